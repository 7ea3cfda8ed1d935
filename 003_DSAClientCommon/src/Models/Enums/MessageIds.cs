/*
 * Message identifiers in numbered blocks: the 1000s for the Arc graphics check, the 2000s for
 * platform firmware and the 4000s for configuration data; the 3000s are unused. The shared
 * serializer options read enums as numbers, so these values must match what the service sends, and
 * renumbering a member changes its meaning on the wire. UiMessage.Id is nullable, so a message
 * without an id stays null rather than None.
 */
namespace DSAClientCommon.Models.Enums
{
    public enum MessageIds
    {
        None = 0,

        // Arc GraphicsCheck Messages
        ArcOsNotCompatible = 1000,
        ArcResizableBarNotSupported = 1001,
        ArcResizableBarNotEnabled = 1002,
        ArcCheckResizableBarError = 1003,
        ArcNotRunningInUefiMode = 1004,
        ArcCompatibilityPass = 1005,

        // Platform Firmware Messages
        CheckPlatformError = 2000,
        /// <summary>
        /// This block runs from 2000 to 2006 with no gaps; a new member should take 2007 to keep it
        /// contiguous.
        /// </summary>
        CheckAmdPlatform = 2001,
        PlatformFwUpdateAvailable = 2002,
        PlatformFwWithoutReBar = 2003,
        PlatformFwOnOdm = 2004,
        PlatformLegacy = 2005,
        IntelArcReady = 2006,

        // Configuration Data Messages
        SessionStartupNoConfigDataNoInternet = 4000,
        /// <summary>
        /// This block runs from 4000 to 4030 with no gaps; the next free value is 4031.
        /// </summary>
        SessionStartupNoConfigDataNetworkError = 4001,
        SessionStartupNoConfigDataUnknown = 4002,
        SessionStartupInvalidConfigData = 4003,
        SessionStartupPopulateException = 4004,
        SessionBadRulesEngine = 4005,
        SessionForceRefreshNoConfigDataNoInternet = 4006,
        SessionForceRefreshNoConfigDataNetworkError = 4007,
        SessionForceRefreshInvalidConfigData = 4008,
        SessionForceRefreshPopulateException = 4009,
        SessionAfterInstallPopulateException = 4010,
        SessionStartupPersistentSessionNotStarted = 4011,
        SessionForceRefreshNoInternetFallbackData = 4012,
        SessionForceRefreshNetworkErrorFallbackData = 4013,
        SessionStartupStaleConfigDataNoInternet = 4014,
        SessionStartupStaleConfigDataNetworkError = 4015,
        SessionStaleDeviceData = 4016,
        SessionStaleUpdateData = 4017,
        SessionStaleStorageDeviceData = 4018,
        SessionStaleSystemInventoryData = 4019,
        SessionNoDsaOs = 4020,
        SessionNoSafeDsaDirectory = 4021,
        SessionUpdatePopulateException = 4022,
        SessionUpdateNoConfigDataNoInternet = 4023,
        SessionUpdateStaleConfigDataNoInternet = 4024,
        SessionUpdateNoConfigDataNetworkError = 4025,
        SessionUpdateStaleConfigDataNetworkError = 4026,
        SessionUpdateInvalidConfigData = 4027,
        SessionUpdateStaleConfigData = 4028,
        SessionNoSoftwareConfigurations = 4029,
        SessionRefreshLimitNoConfigData = 4030,
    }
}
