/*
 * The WIFI inputs that 015 WifiAnalyzerTask reads.
 */
using System;

namespace AnalyzerTestSupport
{
    public partial class CollectorDbBuilder
    {
        public const string WifiLibrary = "WIFI";

        /// <summary>
        /// Each single-value method writes one STRING counter with no private data; repeated calls
        /// for one session reuse the input ID that Input made on the first call.
        /// </summary>
        public CollectorDbBuilder AddWifiState(int sessionId, DateTime localTime, string state)
        {
            return AddString(sessionId, WifiLibrary, "NET:WIFI:INTERFACE:STATE::", localTime, state);
        }

        public CollectorDbBuilder AddWifiInterfaceName(int sessionId, DateTime localTime, string name)
        {
            return AddString(sessionId, WifiLibrary, @"NET:WIFI:AP:CONNECTED\INTERFACE_NAME::", localTime, name);
        }

        public CollectorDbBuilder AddWifiError(int sessionId, DateTime localTime, string error)
        {
            return AddString(sessionId, WifiLibrary, "NET:WIFI:INTERFACE:ERROR::", localTime, error);
        }

        /// <summary>The connected access point's BSSID and properties, all at one time.</summary>
        public CollectorDbBuilder AddWifiAccessPoint(int sessionId, DateTime localTime, string bssid, long security, long linkSpeedKbps, long cypherAlgorithm, long authenticationAlgorithm, long levelPercent)
        {
            // All six access-point counters share localTime and have null private data; the
            // numeric properties go to the ULL table exactly as passed, so a test supplies the
            // collector's own codes for security, cypher and authentication.
            AddString(sessionId, WifiLibrary, @"NET:WIFI:AP:CONNECTED\BSSID::", localTime, bssid);
            AddUll(sessionId, WifiLibrary, @"NET:WIFI:AP:CONNECTED\SECURITY::", localTime, security);
            AddUll(sessionId, WifiLibrary, @"NET:WIFI:AP:CONNECTED\LINK_SPEED:Kbps:", localTime, linkSpeedKbps);
            AddUll(sessionId, WifiLibrary, @"NET:WIFI:AP:CONNECTED\CYPHER_ALGORITHM::", localTime, cypherAlgorithm);
            AddUll(sessionId, WifiLibrary, @"NET:WIFI:AP:CONNECTED\AUTHENTICATION_ALGORITHM::", localTime, authenticationAlgorithm);
            return AddUll(sessionId, WifiLibrary, @"NET:WIFI:AP:CONNECTED\LEVEL:%:", localTime, levelPercent);
        }
    }
}
