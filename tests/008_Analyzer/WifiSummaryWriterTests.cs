/*
 * Tests the Wi-Fi summary writers by building access point data in memory and comparing the text
 * they write, line by line. Ap fills per-day histograms of signal level and channel, Registry
 * indexes the points by id, Connected marks one point as connected, and Write captures a writer's
 * output as lines. Connected sections cover only the connected point, while registry sections add
 * up every point.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Analyzer;
using Xunit;

public class WifiSummaryWriterTests {
    static readonly DateTime Day = new DateTime(2024, 3, 4);

    /// <summary>
    /// Each sample is a day offset, a level, a channel and a count n; the count goes into both
    /// histograms, so a repeated level or channel on one day accumulates.
    /// </summary>
    static ApData Ap(int id, params (int day, int level, int channel, int n)[] samples) {
        var ap = new ApData { apId = id, apBSSID = "aa:bb:cc:00:00:0" + id };
        foreach (var s in samples) {
            var d = Day.AddDays(s.day);
            if (!ap.rssDict.ContainsKey(d)) { ap.rssDict[d] = new Dictionary<int, int>(); ap.chanDict[d] = new Dictionary<int, int>(); }
            ap.rssDict[d][s.level] = ap.rssDict[d].GetValueOrDefault(s.level) + s.n;
            ap.chanDict[d][s.channel] = ap.chanDict[d].GetValueOrDefault(s.channel) + s.n;
        }
        return ap;
    }

    static ApRegistry Registry(params ApData[] aps) {
        var r = new ApRegistry();
        foreach (var ap in aps) r.apDict[ap.apId] = ap;
        return r;
    }

    static WifiConnectedTable Connected(ApData ap) {
        var t = new WifiConnectedTable();
        t.connectedDict[ap.apId.ToString()] = new WifiSampleState { State = new WifiState("connected"), ConnBssid = ap.apBSSID };
        return t;
    }

    static string[] Write(Action<StreamWriter> write) {
        // Invariant culture makes averages print with a '.' separator.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var ms = new MemoryStream();
        // Disposing the writer flushes it into the stream before ToArray, and the encoding without
        // a BOM leaves the first line unprefixed.
        using (var sw = new StreamWriter(ms, new UTF8Encoding(false))) write(sw);
        // Output that ends in a newline leaves a trailing empty element after the split.
        return Encoding.UTF8.GetString(ms.ToArray()).Split(Environment.NewLine);
    }

    // two APs, 1 connected; levels 55 (x10), 58 (x2) on day 0, 100 (x1) and 71 (x3) on day 2
    static readonly ApData Connected1 = Ap(1, (0, 55, 6, 10), (0, 58, 6, 2), (2, 100, 11, 1), (2, 71, 6, 3));
    static readonly ApData Other2 = Ap(2, (1, 20, 1, 4));

    [Fact]
    public void ConnectedSections_WriteOneLinePerConnectedAp() {
        var reg = Registry(Connected1, Other2);
        var conn = Connected(Connected1);

        var rss = Write(sw => { var w = new WifiApConnRss(sw); w.WriteHeaderStream(); w.WriteItems(reg, conn); });
        // Levels 55 and 58 share bin 50 with 10 + 2 counts; the dates run from the first to the
        // last sampled day.
        Assert.Equal(new[] {
            "",
            "[WifiApConnRss]AccessPointId, BeginDate,EndDate,Samples,Average,SPARSE HISTOGRAM[BIN[00,90],Count]ByDECILE",
            // (550 + 116 + 100 + 213) / 16 = 61.1875; 100 falls into bin 90
            "1,2024-03-04,2024-03-06,16,61.19,  [50,12],  [70,3],  [90,1]",
            "" }, rss);

        var chan = Write(sw => new WifiApChannelSave(sw).WriteItems(reg, conn));
        // (6*15 + 11) / 16 = 6.3125; the channel is the bin
        Assert.Equal(new[] { "1,2024-03-04,2024-03-06,16,6.31,  [6,15],  [11,1]", "" }, chan);

        // This global switch makes each line start with the BSSID instead of the id; the finally
        // block restores it for the other tests.
        globalData.bCareProduct = true;
        try {
            var care = Write(sw => new WifiApConnRss(sw).WriteItems(reg, conn));
            Assert.StartsWith("aa:bb:cc:00:00:01,2024-03-04,", care[0]);
        } finally { globalData.bCareProduct = false; }
    }

    [Fact]
    public void RegistrySections_AddUpAllAps_OrReportNoSamples() {
        var reg = Registry(Connected1, Other2);
        var rss = Write(sw => new WifiRssSave(sw).WriteItems(reg));
        // Adding Other2's four level-20 samples gives 20 samples and (979 + 80) / 20 = 52.95; for
        // channels, (101 + 4) / 20 = 5.25.
        Assert.Equal("2024-03-04,2024-03-06,20,52.95,  [20,4],  [50,12],  [70,3],  [90,1]", rss[0]);
        var chan = Write(sw => new WifiChannelSave(sw).WriteItems(reg));
        Assert.Equal("2024-03-04,2024-03-06,20,5.25,  [1,4],  [6,15],  [11,1]", chan[0]);

        var err = new StringWriter();
        var old = Console.Error;
        Console.SetError(err);
        try {
            // With an empty registry, neither writer writes a line; each reports an error on the
            // captured error stream instead.
            var empty = Write(sw => { new WifiRssSave(sw).WriteItems(new ApRegistry()); new WifiChannelSave(sw).WriteItems(new ApRegistry()); });
            Assert.Equal(new[] { "" }, empty);
        } finally { Console.SetError(old); }
        // Splitting on the message yields one more part than it has occurrences, so this checks
        // that each writer reported once.
        Assert.Equal(2, err.ToString().Split("Error occurred attempting to write AP data").Length - 1);
    }

    [Fact]
    public void BriefMode_WritesShortHeaderAndFlatPairs() {
        var reg = Registry(Connected1, Other2);
        var lines = Write(sw => { var w = new WifiApConnRss(sw) { brief = true }; w.WriteHeaderStream(); w.WriteItems(reg, Connected(Connected1)); });
        // Brief mode drops the header's leading blank line and column names and writes the bins as
        // flat bin,count pairs.
        Assert.Equal(new[] { "[WifiApConnRss]", "1,2024-03-04,2024-03-06,16,61.19,50,12,70,3,90,1", "" }, lines);
    }

    [Fact]
    public void Locales_SharedLocaleWrittenOnceWithAllItsAps() {
        var shared = new WifiApLocale { name = "Home", intervalStart = Day.AddHours(7), intervalEnd = Day.AddDays(1).AddHours(22) };
        shared.localeTimeDict[8] = 3;
        var a = new ApData { apId = 1, locale = shared };
        var b = new ApData { apId = 2, locale = shared };
        a.anotherApInLocale = b;
        b.anotherApInLocale = a;
        var alone = new ApData { apId = 3, locale = new WifiApLocale { name = "Cafe", intervalStart = Day, intervalEnd = Day } };
        var none = new ApData { apId = 4 };

        var lines = Write(sw => { var w = new WifiApLocaleSave(sw) { brief = true }; w.WriteHeaderStream(); w.WriteItems(Registry(a, b, alone, none)); });
        // Home appears once although two points share it: its interval, the entry 8 → 3 of its
        // time table, then the ids 2 and 1. Cafe has only its id, and point 4, which has no
        // locale, writes nothing.
        Assert.Equal(new[] {
            "[WifiLocales]",
            "Home,2024-03-04 07:00:00,2024-03-05 22:00:00,8,3,2,1",
            "Cafe,2024-03-04 00:00:00,2024-03-04 00:00:00,3",
            "" }, lines);
    }
}
