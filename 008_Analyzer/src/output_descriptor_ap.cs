/*
 * Writes summary sections to a StreamWriter, one class per section: signal-strength histograms per
 * connected AP and over all APs, channel histograms per connected AP and over all APs, and locales
 * with the ids of their APs. Each constructor stores the writer and the section tag, and
 * WriteHeaderStream must be called before WriteItems so the tag line comes before the rows.
 * Members used here but not declared here, such as sw, header, brief, the date formats and the
 * ReduceHistogram methods, are inherited from SummarySaveDescriptor. In brief mode the header has
 * no column names and histogram pairs are written without brackets.
 */
namespace Analyzer {

    /// <summary>
    /// Writes one signal-strength row for each registry AP that also appears in the connected
    /// table.
    /// </summary>
    public class WifiApConnRss : SummarySaveDescriptor {
        public WifiApConnRss(System.IO.StreamWriter __sw) { sw = __sw; header = "[WifiApConnRss]"; }

        /// <summary>
        /// In brief mode this returns only the tag, for example "[WifiApConnRss]", with no column
        /// list.
        /// </summary>
        public string GetHeaderStr() {
            return header +
                (brief ? "" :
                    "AccessPointId, BeginDate,EndDate,Samples,Average,SPARSE HISTOGRAM[BIN[00,90],Count]ByDECILE");
        }

        public void WriteHeaderStream() {
            // In full mode a blank line separates this section from whatever was written before
            // it.
            if (!brief) sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }

        public void WriteItems(ApRegistry apRegistry, WifiConnectedTable wifiConnectedTable) {
            // connectedDict is keyed by string, so each registry key is matched through its
            // ToString form.
            var mDict = wifiConnectedTable.connectedDict;

            foreach (var entry in apRegistry.apDict) {
                // only process apData connected to an SSID
                if (mDict.ContainsKey(entry.Key.ToString())) {
                    // The histogram, date range and totals are reset for each AP, so nothing
                    // carries over from one AP's row to the next.
                    System.Collections.Generic.SortedDictionary<int, int> __m = new System.Collections.Generic.SortedDictionary<int, int>();
                    // The sentinels make the first daily key replace both bounds. If rssDict is
                    // empty, the sentinels themselves are printed as dates, with 0 samples and an
                    // average of 0.00.
                    System.DateTime first = System.DateTime.MaxValue;
                    System.DateTime last = System.DateTime.MinValue;
                    int samples = 0;
                    double avg = 0.0;

                    // bCareProduct decides whether the row is identified by the AP's BSSID or by
                    // its registry key.
                    if (globalData.bCareProduct)
                        sw.Write("{0},", entry.Value.apBSSID);
                    else
                        sw.Write("{0},", entry.Key.ToString());

                    foreach (var daily_histogram in entry.Value.rssDict) {
                        if (first.CompareTo(daily_histogram.Key) >= 0) first = daily_histogram.Key;
                        if (last.CompareTo(daily_histogram.Key) <= 0) last = daily_histogram.Key;

                        int count;
                        double average;
                        // The day's histogram is folded into __m, and the result is reassigned.
                        // The call also reports that day's count and average.
                        __m = ReduceHistogramWithFloorKey(entry.Key, out count, out average, __m, daily_histogram.Value);

                        samples += count;
                        // avg adds up the per-day average values exactly as they are returned. For
                        // example, days returning (2, 10) and (3, 20) give 5 samples and a printed
                        // average of 30/5 = 6.00.
                        avg += average;
                    }
                    sw.Write("{0},{1},{2},{3:F2}",
                        first.Date.ToString(dateFormat),
                        last.Date.ToString(dateFormat),
                        samples,
                        samples > 0 ? avg / samples : 0.0);

                    // A bin of 40 with a count of 7 is written as ",40,7" in brief mode and as ",
                    // [40,7]" otherwise. SortedDictionary makes the bins come out in ascending
                    // order.
                    var stringFormat = brief ? ",{0},{1}" : ",  [{0},{1}]";
                    foreach (var e in __m) sw.Write(stringFormat, e.Key, e.Value);
                    sw.WriteLine();
                }
            }
        }
    }


    /// <summary>
    /// Writes a single signal-strength row that merges every AP in the registry, whether or not it
    /// was connected.
    /// </summary>
    public class WifiRssSave : SummarySaveDescriptor {
        public WifiRssSave(System.IO.StreamWriter __sw) { sw = __sw; header = "[WifiRss]"; }
        public string GetHeaderStr() {
            return header +
                (brief ? "" :
                    "BeginDate,EndDate,Samples,Average,SPARSE HISTOGRAM[BIN[00,90],Count]ByDECILE");
        }

        public void WriteHeaderStream() {
            if (!brief) sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }

        public void WriteItems(ApRegistry apRegistry) {
            // One histogram and one date range are shared by all APs and all days.
            var __m = new System.Collections.Generic.SortedDictionary<int, int>();
            System.DateTime first = System.DateTime.MaxValue;
            System.DateTime last = System.DateTime.MinValue;
            int samples = 0;
            double avg = 0.0;

            foreach (var entry in apRegistry.apDict) {
                foreach (var daily_histogram in entry.Value.rssDict) {
                    if (first.CompareTo(daily_histogram.Key) >= 0) first = daily_histogram.Key;
                    if (last.CompareTo(daily_histogram.Key) <= 0) last = daily_histogram.Key;

                    int count;
                    double average;
                    __m = ReduceHistogramWithFloorKey(entry.Key, out count, out average, __m, daily_histogram.Value);

                    samples += count;
                    avg += average;
                }
            }
            // A row is written only when at least one sample was counted. Otherwise no data row
            // follows the header, and a message is logged through addmsg.
            if (samples > 0) {
                sw.Write("{0},{1},{2},{3:F2}", first.Date.ToString(dateFormat), last.Date.ToString(dateFormat), samples, avg / samples);

                var stringFormat = brief ? ",{0},{1}" : ",  [{0},{1}]";
                foreach (var e in __m) sw.Write(stringFormat, e.Key, e.Value);
                sw.WriteLine();
            }
            else {
                globalData.addmsg("Error occurred attempting to write AP data to registry");
            }

        }
    }


    /// <summary>
    /// Writes a channel row for each connected AP. It works like the per-AP signal-strength
    /// section, but reads chanDict and reduces it with the artificial-key variant.
    /// </summary>
    public class WifiApChannelSave : SummarySaveDescriptor {
        public WifiApChannelSave(System.IO.StreamWriter __sw) { sw = __sw; header = "[WifiApChannel]"; }
        public string GetHeaderStr() {
            return header +
                (brief ? "" :
                    "AccessPointId, BeginDate,EndDate,Samples,Average,SPARSE HISTOGRAM[BIN[1,14],Count]");
        }

        public void WriteHeaderStream() {
            if (!brief) sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }

        public void WriteItems(ApRegistry apRegistry, WifiConnectedTable wifiConnectedTable) {
            var mDict = wifiConnectedTable.connectedDict;

            foreach (var entry in apRegistry.apDict) {
                // only process apData connected to an SSID
                if (mDict.ContainsKey(entry.Key.ToString())) {

                    System.Collections.Generic.SortedDictionary<int, int> __m = new System.Collections.Generic.SortedDictionary<int, int>();
                    System.DateTime first = System.DateTime.MaxValue;
                    System.DateTime last = System.DateTime.MinValue;
                    int samples = 0;
                    double avg = 0.0;

                    if (globalData.bCareProduct)
                        sw.Write("{0},", entry.Value.apBSSID);
                    else
                        sw.Write("{0},", entry.Key.ToString());

                    foreach (var daily_histogram in entry.Value.chanDict) {
                        if (first.CompareTo(daily_histogram.Key) >= 0) first = daily_histogram.Key;
                        if (last.CompareTo(daily_histogram.Key) <= 0) last = daily_histogram.Key;

                        int count;
                        double average;
                        // Channel histograms are merged with ReduceHistogramWithArtificialKey
                        // rather than the floor-key reduction used for signal strength.
                        __m = ReduceHistogramWithArtificialKey(entry.Key, out count, out average, __m, daily_histogram.Value);

                        samples += count;
                        avg += average;
                    }
                    // The row's data and line ending are written only when samples is positive. An
                    // AP with no channel samples logs a message instead.
                    if (samples > 0) {
                        sw.Write("{0},{1},{2},{3:F2}", first.Date.ToString(dateFormat), last.Date.ToString(dateFormat), samples, avg / samples);

                        var stringFormat = brief ? ",{0},{1}" : ",  [{0},{1}]";
                        foreach (var e in __m) sw.Write(stringFormat, e.Key, e.Value);
                        sw.WriteLine();
                    }
                    else {
                        globalData.addmsg("Error occurred attempting to write wifi data to registry");
                    }
                }
            }
        }
    }




    /// <summary>
    /// Writes one channel row merged over every AP in the registry, without filtering by
    /// connection.
    /// </summary>
    public class WifiChannelSave : SummarySaveDescriptor {
        public WifiChannelSave(System.IO.StreamWriter __sw) { sw = __sw; header = "[WifiChannel]"; }
        public string GetHeaderStr() {
            return header +
                (brief ? "" :
                    "BeginDate,EndDate,Samples,Average,SPARSE HISTOGRAM[BIN[1,14],Count]");
        }

        public void WriteHeaderStream() {
            if (!brief) sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }

        public void WriteItems(ApRegistry apRegistry) {
            System.Collections.Generic.SortedDictionary<int, int> __m = new System.Collections.Generic.SortedDictionary<int, int>();
            System.DateTime first = System.DateTime.MaxValue;
            System.DateTime last = System.DateTime.MinValue;
            int samples = 0;
            double avg = 0.0;

            foreach (var entry in apRegistry.apDict) {
                foreach (var daily_histogram in entry.Value.chanDict) {
                    if (first.CompareTo(daily_histogram.Key) >= 0) first = daily_histogram.Key;
                    if (last.CompareTo(daily_histogram.Key) <= 0) last = daily_histogram.Key;

                    int count;
                    double average;
                    __m = ReduceHistogramWithArtificialKey(entry.Key, out count, out average, __m, daily_histogram.Value);

                    samples += count;
                    avg += average;
                }
            }
            if (samples > 0) {
                sw.Write("{0},{1},{2},{3:F2}", first.Date.ToString(dateFormat), last.Date.ToString(dateFormat), samples, avg / samples);

                var stringFormat = brief ? ",{0},{1}" : ",  [{0},{1}]";
                foreach (var e in __m) sw.Write(stringFormat, e.Key, e.Value);
                sw.WriteLine();
            }
            else {
                globalData.addmsg("Error occurred attempting to write AP data to registry");
            }
        }

    }

    /// <summary>
    /// Writes one row per locale. Several APs can reference the same locale object, and their ids
    /// are written on that locale's row.
    /// </summary>
    public class WifiApLocaleSave : SummarySaveDescriptor {
        public WifiApLocaleSave(System.IO.StreamWriter __sw) { sw = __sw; header = "[WifiLocales]"; }
        public string GetHeaderStr() {
            return header +
                (brief ? "" :
                    "LocaleName,FirstContact,LastContact,SPARSE HISTOGRAM[Time,Count],ApIds");
        }

        public void WriteHeaderStream() {
            if (!brief) sw.WriteLine();
            sw.WriteLine(GetHeaderStr());
        }

        public void WriteItems(ApRegistry apRegistry) {

            // This first pass resets the visit marker on every locale. Without it, a "saved" mark
            // left by an earlier call would suppress those locales now.
            foreach (var entry in apRegistry.apDict) {
                if (entry.Value.locale != null)
                    entry.Value.locale.visit = "touch";
            }

            // now wite the output
            foreach (var entry in apRegistry.apDict) {
                if (entry.Value.locale == null) continue;   // not a locale-containing AP
                // The locale was already written when another AP sharing the same object was
                // processed.
                if (entry.Value.locale.visit == "saved") continue;   // already written

                WifiApLocale l = entry.Value.locale;
                // Each row holds the locale name, the start and end of its contact interval, and
                // its time histogram pairs.
                sw.Write("{0},{1},{2}", l.name, l.intervalStart.ToString(dateTimeFormat), l.intervalEnd.ToString(dateTimeFormat));
                var stringFormat = brief ? ",{0},{1}" : ",  [{0},{1}]";
                foreach (var e in l.localeTimeDict) sw.Write(stringFormat, e.Key, e.Value);

                // Follows anotherApInLocale around the ring, starting after this AP and stopping
                // when the ring comes back to it, then writes this AP's own id last. For a ring
                // A→B→C→A reached at A, the ids come out as B, C, A. The ring must lead back to
                // the entry, or this loop does not end.
                for (ApData an = entry.Value.anotherApInLocale; an != entry.Value; an = an.anotherApInLocale) {
                    sw.Write(",{0}", an.apId);
                }
                if (entry.Value != null)
                    sw.Write(",{0}", entry.Value.apId);
                sw.WriteLine();
                // Marking the shared locale as "saved" makes every other AP that holds this same
                // object skip it in later iterations.
                entry.Value.locale.visit = "saved";
            }
        }

    }
}
