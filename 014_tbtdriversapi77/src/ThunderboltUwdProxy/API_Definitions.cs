/*
 * Enums shared by the proxy data classes and interface. A member without an explicit value takes
 * the previous value plus one, starting from 0. Inserting or reordering a member therefore
 * renumbers every member after it.
 */
namespace ThunderboltUwdProxy
{
    public enum DevicePower
    {
        SelfPowered = 0,
        BusPoweredNormal,
        BusPoweredHigh,
        Unknown
    }

    public enum DriverEventType
    {
        Unknown = 0,
        TopologyChanged,
        DeviceConnected,
        ApproveDeviceRequired,
        DeviceDisconncted,
        DeviceTunneled,
        InterDomainConnected,
        InterDomainDisconnected,
        FirmwareUpdateComplete,
        DeviceSecurityLevelMismatch,
        DeviceSL2ChallengeFailed,
    }

    /// <summary>
    /// This enum reuses member names from DriverEventType but not the same numbers. DeviceConnected
    /// through DeviceTunneled carry 2 to 5 in both, but InterDomainConnected is 6 in
    /// DriverEventType and 8 here.
    /// </summary>
    public enum DriverMultiApplicationEventId
    {
        InvalidEvent = 0,
        DriverAboutToRemove,
        DeviceConnected,
        ApproveDeviceRequired,
        DeviceDisconncted,
        DeviceTunneled,
        DeviceSecurityLevelMismatch,
        DeviceSL2ChallengeFailed,
        InterDomainConnected,
        InterDomainDisconnected,
    }

    public enum EndPointNodeApprovalTypes
    {
        Rejected = 0,
        ApprovedOnce,
        ApprovedAlways,
        ApprovedAlwaysAddToPreBoot,
    }

    public enum EndPointState
    {
        Connected = 0,
        UpstreamNotTunneled,
        WaitingForUserApproval,
        Tunneling,
        Tunneled,
        Rejected,
        UpdatingFirmware,
        Error,
    }

    public enum EventsQueueType
    {
        DriverEvents = 0,
    }

    public enum FirmwareUpdateCompleteStatus
    {
        Successful = 0,
        ImagePrecheckFailed,
        WriteToNvmFailed,
        AuthenticationFailed,
        PowerCycleFailed,
    }

    public enum FirmwareUpdateState
    {
        Idle = 0,
        WritingToNvm,
        Authenticating,
        PowerCycling,
        Error,
        AuthenticationError,
        FinishedWriteToNvm,
    }

    public enum InterDomainConnectionControlActionTypes
    {
        Disconnect = 0,
        Reconnect,
    }

    public enum InterDomainConnectionState
    {
        Idle = 0,
        InHandshake,
        LoggedOut,
        Authenticating,
        Connected,
        Error,
    }

    public enum Rtd3State
    {
        Unsupported = 0,
        D0,
        RTD3,
    }

    public enum SecurityLevel
    {
        AutoConnect = 0,
        UserAuthorization,
        SecureConnect,
        DisplayPortOnly,
        UsbOnlyOnFirstDepth,
        PciTunnelingDisabled,
        /// <summary>
        /// Unknown is 0xFF, which leaves a gap after PciTunnelingDisabled = 5; the tbt_drivers_api
        /// SecurityLevel uses 5 for Unknown instead.
        /// </summary>
        Unknown = 0xFF,
    }

    public enum TopologyNodeType
    {
        Unknown = 0,
        HostRouter,
        EndPoint,
        InterDomainConnection,
    }
}
