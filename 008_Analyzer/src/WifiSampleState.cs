/*
 * Holds the fields of one Wi-Fi sample. Each field starts at a sentinel such as int.MinValue, -1
 * or an "Unknown..." string, so a field that was never set can be told apart from a real reading.
 * CopyFrom overwrites every field from another sample.
 */
namespace Analyzer {
public class WifiSampleState 
{
        public WifiState State = new WifiState("unknown");
        public string Error = "NoError";
        public string ConnBssid = "UnknownBSSID";
        public int ConnLinkSpeed = int.MinValue;
        public int ConnLevel = int.MinValue;

        public string InterfaceGuid = "UnknownInterface";
        public string InterfaceCard = "UnknownCard";
        public int Security = -1;
        public int Cypher = -1;
        public int Authentication = -1;
        public string Profile = "UnknownProfile";
        public string ScanBssid = "UnknownBSSID";
        public int ScanLevel = int.MinValue;
        public int ScanChannel = int.MinValue;

	/// <summary>
	/// Assigns all fourteen fields from s and returns this, so a copy can be made in one
	/// expression, for example new WifiSampleState().CopyFrom(s).
	/// </summary>
	public WifiSampleState CopyFrom(WifiSampleState s) {
		State =  s.State;
		Error =  s.Error;
		ConnBssid =   s.ConnBssid;
		ConnLinkSpeed = s.ConnLinkSpeed;
		ConnLevel = s.ConnLevel;
		InterfaceGuid =	 s.InterfaceGuid;
		InterfaceCard =	 s.InterfaceCard;
		Security =	 s.Security;
		Cypher =	 s.Cypher;
		Authentication =  s.Authentication;
		Profile =	s.Profile;
		ScanBssid =	s.ScanBssid;
		ScanLevel =	 s.ScanLevel;
		ScanChannel =	s.ScanChannel;
		return this;
}
}
}
