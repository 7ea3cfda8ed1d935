// Written for this build: the access-point data types the section writers read were not in the code base.
using System;
using System.Collections.Generic;

namespace Analyzer {

    // Access points by id (apData.apId).
    public class ApRegistry {
        public SortedDictionary<int, ApData> apDict = new SortedDictionary<int, ApData>();
    }

    public class ApData {
        public string apBSSID;
        public int apId;
        // per day: level (percent) -> samples
        public SortedDictionary<DateTime, Dictionary<int, int>> rssDict = new SortedDictionary<DateTime, Dictionary<int, int>>();
        // per day: channel -> samples
        public SortedDictionary<DateTime, Dictionary<int, int>> chanDict = new SortedDictionary<DateTime, Dictionary<int, int>>();
        public WifiApLocale locale;
        // ring of the access points that share this one's locale; a lone one points to itself
        public ApData anotherApInLocale;

        public ApData() { anotherApInLocale = this; }
    }

    public class WifiApLocale {
        public string name;
        public DateTime intervalStart;
        public DateTime intervalEnd;
        // hour of day -> samples
        public SortedDictionary<int, int> localeTimeDict = new SortedDictionary<int, int>();
        public string visit;
    }

    // Access points the machine was connected to, by apId as text.
    public class WifiConnectedTable {
        public Dictionary<string, WifiSampleState> connectedDict = new Dictionary<string, WifiSampleState>();
    }

    public class WifiState {
        public readonly string name;
        public WifiState(string name) { this.name = name; }
        public override string ToString() { return name; }
    }

    public static class globalData {
        public static bool bCareProduct;
        public static void addmsg(string msg) { Console.Error.WriteLine(msg); }
    }
}
