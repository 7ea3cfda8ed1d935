/*
 * In these older enum copies, SecurityLevel ends at Unknown = 5, whereas the ThunderboltUwdProxy
 * copy uses 5 for PciTunnelingDisabled.
 */
namespace tbt_drivers_api
{
    public enum Rtd3State
    {
        Unsupported = 0,
        D0,
        RTD3,
    };

    public enum SecurityLevel
    {
        AutoConnect = 0,
        UserAuthorization,
        SecureConnect,
        DisplayPortOnly,
        UsbOnlyOnFirstDepth,
        Unknown = 5,
    };

    public enum DevicePower
    {
        SelfPowered = 0,
        BusPoweredNormal,
        BusPoweredHigh,
        Unknown
    }
}
