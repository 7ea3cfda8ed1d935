// Written for this build: the writers' base class was not in the code base.
// Holds what the section writers share and the two histogram reducers they call.
using System.Collections.Generic;

namespace Analyzer {

    public class SummarySaveDescriptor {
        public System.IO.StreamWriter sw;
        public string header;
        public bool brief;
        public string dateFormat = "yyyy-MM-dd";
        public string dateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        // Signal level (percent, 0..100) by decile: bins 0,10,..,90; 100 falls into bin 90.
        // Merges one day's histogram into m; count = samples of that day, average = sum of their levels
        // (the writers add the sums up and divide by the total count).
        public SortedDictionary<int, int> ReduceHistogramWithFloorKey(int apKey, out int count, out double average,
                SortedDictionary<int, int> m, Dictionary<int, int> daily) {
            count = 0;
            average = 0.0;
            foreach (var e in daily) {
                int bin = System.Math.Clamp(e.Key / 10 * 10, 0, 90);
                m[bin] = m.GetValueOrDefault(bin) + e.Value;
                count += e.Value;
                average += (double)e.Key * e.Value;
            }
            return m;
        }

        // Channels: the channel number itself is the bin key.
        public SortedDictionary<int, int> ReduceHistogramWithArtificialKey(int apKey, out int count, out double average,
                SortedDictionary<int, int> m, Dictionary<int, int> daily) {
            count = 0;
            average = 0.0;
            foreach (var e in daily) {
                m[e.Key] = m.GetValueOrDefault(e.Key) + e.Value;
                count += e.Value;
                average += (double)e.Key * e.Value;
            }
            return m;
        }
    }
}
