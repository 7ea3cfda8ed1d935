// Example: build an access-point registry with two access points (the first one connected),
// three days of samples, a locale both share, and write the five WiFi summary sections to standard output.
// Pass "brief" for the short form.
using System;
using System.Collections.Generic;
using System.IO;
using Analyzer;

class Program {
    static void Main(string[] args) {
        // Only an exact first argument of brief switches every writer to the short form, and any
        // other argument is ignored.
        bool brief = args.Length > 0 && args[0] == "brief";
        var day = new DateTime(2024, 3, 4);

        var home = new WifiApLocale { name = "Home", intervalStart = day.AddHours(7), intervalEnd = day.AddDays(2).AddHours(22) };
        home.localeTimeDict[8] = 12;
        home.localeTimeDict[20] = 30;

        var office = new ApData { apId = 1, apBSSID = "aa:bb:cc:dd:ee:01", locale = home };
        var hallway = new ApData { apId = 2, apBSSID = "aa:bb:cc:dd:ee:02", locale = home };
        // These two links close a two-member ring, so each access point can reach the other;
        // without them each would still point to itself from the ApData constructor.
        office.anotherApInLocale = hallway;
        hallway.anotherApInLocale = office;

        for (int d = 0; d < 3; d++) {
            // The office's lowest level rises by one each day: 55, 56, 57.
            // ReduceHistogramWithFloorKey would put day 0 into bins 50 (10 samples), 70 (5) and 90
            // (1), since 100 clamps to 90.
            office.rssDict[day.AddDays(d)] = new Dictionary<int, int> { [55 + d] = 10, [78] = 5, [100] = 1 };
            office.chanDict[day.AddDays(d)] = new Dictionary<int, int> { [6] = 16 };
            hallway.rssDict[day.AddDays(d)] = new Dictionary<int, int> { [20] = 4, [34] = 2 };
            hallway.chanDict[day.AddDays(d)] = new Dictionary<int, int> { [1] = 5, [11] = 1 };
        }

        var registry = new ApRegistry();
        registry.apDict[office.apId] = office;
        registry.apDict[hallway.apId] = hallway;

        var connected = new WifiConnectedTable();
        // The key is the apId as text, "1", so only the office is marked connected here.
        connected.connectedDict[office.apId.ToString()] = new WifiSampleState { State = new WifiState("connected"), ConnBssid = office.apBSSID, ConnLevel = 78 };

        // Disposing the writer at the end of Main also disposes the standard output stream it
        // wraps.
        using var sw = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };

        // All five writers share sw, so their sections appear in the order they are written here,
        // each with its header before its items.
        var apRss = new WifiApConnRss(sw) { brief = brief };
        apRss.WriteHeaderStream();
        apRss.WriteItems(registry, connected);

        var rss = new WifiRssSave(sw) { brief = brief };
        rss.WriteHeaderStream();
        rss.WriteItems(registry);

        var apChannel = new WifiApChannelSave(sw) { brief = brief };
        apChannel.WriteHeaderStream();
        apChannel.WriteItems(registry, connected);

        var channel = new WifiChannelSave(sw) { brief = brief };
        channel.WriteHeaderStream();
        channel.WriteItems(registry);

        var locales = new WifiApLocaleSave(sw) { brief = brief };
        locales.WriteHeaderStream();
        locales.WriteItems(registry);
    }
}
