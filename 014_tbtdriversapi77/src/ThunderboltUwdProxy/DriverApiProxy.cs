/*
 * Provides the shared base of the per-version driver proxies, plus a Win32 error enum holding only
 * the success code. The base stores the device adapter it is built with and implements a single
 * call itself: GetApiVersion sends IOCTL_GET_API_VERSION through ReadIoctl and copies the driver's
 * packed major and minor into an ApiVersion, or gives null when the call fails. Every other
 * IDriverApiProxy member is abstract, so a derived proxy decides how each of its calls reaches the
 * adapter held in m_adapter.
 */
using System.Collections.Generic;
using tbt_drivers_api;

namespace ThunderboltUwdProxy
{
    /// <summary>
    /// ReadIoctl returns 0 or the Win32 error of the failed call, so comparing against
    /// ERROR_SUCCESS after a uint cast tells success from failure.
    /// </summary>
    public enum Win32error : uint
    {
        ERROR_SUCCESS = 0,
    }

    /// <summary>
    /// Base of the per-API-version proxies: holds the device adapter and asks the driver for its API version;
    /// the versioned proxies implement the rest.
    /// </summary>
    internal abstract class DriverApiProxy : IDriverApiProxy
    {
        /// <summary>
        /// Protected so derived proxies send their own control codes on the same opened device.
        /// </summary>
        protected TbtDeviceAdapter.IDeviceAdapter m_adapter;

        protected DriverApiProxy(TbtDeviceAdapter.IDeviceAdapter adapter)
        {
            m_adapter = adapter;
        }

        public ApiVersion GetApiVersion()
        {
            // ReadIoctl sends no input and an output buffer of Marshal.SizeOf<DriverApiVersion>
            // bytes, 8 for the two packed uints.
            ReadIoctl<DriverApiVersion> ioctl = new ReadIoctl<DriverApiVersion>(m_adapter, ApplicationIoctlDefs.IOCTL_GET_API_VERSION);
            // Read overwrites this only when the call succeeds.
            DriverApiVersion version = new DriverApiVersion();
            if (ioctl.Read(ref version) != (uint)Win32error.ERROR_SUCCESS)
            {
                return null;
            }

            return new ApiVersion { major = version.major, minor = version.minor };
        }

        public abstract HostControllerInfo GetHostControllerInfo();
        public abstract bool Snapshot();
        public abstract string GetControlDeviceSymbolicLink();
        public abstract bool GetRtd3PowerResource(ref ulong uniqueId);
        public abstract bool ReturnRtd3PowerResource(ulong uniqueId);
        public abstract bool RunPowerCycle();
        public abstract byte[] ReadNvm(RouteString routeString, uint offset, uint length);
        public abstract Topology GetTopology();
        public abstract bool AcquireEventsQueue(ref uint uniqueId);
        public abstract bool ReleaseEventsQueue(uint uniqueId);
        public abstract DriverEventInfo WaitForDriverEvent(uint uniqueId);
        public abstract DriverEventData RetrieveDriverEvent(uint uniqueId, ulong length);
        public abstract bool ConfigPciEndPointConnection(RouteString routeString, UniqueId uniqueID, byte ConnectionID, EndPointNodeApprovalTypes approvalType);
        public abstract bool RemoveApprovedEndPointFromAcl(UniqueId uniqueID);
        public abstract List<ApprovedConnectionData> GetApprovedConnections();
        public abstract bool StartFirmwareUpdate(RouteString routeString, bool skipPreChecks, byte[] image);
        public abstract FirmwareUpdateStatus GetFirmwareUpdateStatus(RouteString routeString);
        public abstract byte[] ReadI2C(RouteString routeString, uint port, uint offset, uint length);
        public abstract bool WriteI2C(RouteString routeString, uint port, uint offset, byte[] data);
        public abstract bool ConnectMultiApplicationEvent(ref ulong uniqueId);
        public abstract void DisconnectMultiApplicationEvent(ulong uniqueId);
        public abstract DriverMultiApplicationEventData WaitForMultiApplicationEvent(ulong uniqueId);
        public abstract NvmVersion GetRouterNvmVersion(RouteString routeString);
        public abstract bool InterDomainConnectionControl(RouteString routeString, InterDomainConnectionControlActionTypes action);
        public abstract uint[] ReadOnBoardRetimerSideBandReg(RouteString routeString, uint retimerSmBusAddr, uint regOffset, uint length);
        public abstract bool WriteOnBoardRetimerSideBandReg(RouteString routeString, uint retimerSmBusAddr, uint regOffset, uint[] wrData);
        public abstract bool ToggleHpdForRetimer(RouteString routeString, uint retimerSmBusAddr);
        public abstract bool IsOnBoardRetimerAccessSupported { get; }
        public abstract byte[] ReadNvmDrom(RouteString routeString, uint offset, uint length);
        public abstract bool IsUsb4DevicesDromReadSupported { get; }
        public abstract bool IsTwoStageFirmwareUpdateSupported { get; }
        public abstract bool WriteEndPointFirmware(RouteString routeString, byte[] image);
        public abstract bool AuthenticateEndPointFirmware(RouteString routeString);
    }
}
