/*
 * Extends the 7_4 proxy only by replacing GetHostControllerInfo. That method now decodes the
 * device-info reply as a 7_5 DeviceInfo and reads a third flag bit for
 * kernelDmaProtectionInfoValid. Event, RTD3 and symbolic-link handling are inherited.
 */
using tbt_drivers_api;
using static tbt_drivers_api.tbt_drivers_api_7_0;

namespace ThunderboltUwdProxy
{
    class DriverApiProxy_7_5 : DriverApiProxy_7_4
    {
        public DriverApiProxy_7_5(TbtDeviceAdapter.IDeviceAdapter adapter) : base(adapter)
        {
        }

        /// <summary>
        /// Fetches device info with one IOCTL_GET_DEVICE_INFO call and returns null when retrieval
        /// fails. Otherwise every HostControllerInfo field is filled from the reply.
        /// </summary>
        public override HostControllerInfo GetHostControllerInfo()
        {
            HostControllerInfo hostControllerInfo = new HostControllerInfo();
            // Creating the 7_5 DeviceInfo here chooses the layout Retrieve deserializes into, so
            // the casts below must name the same type.
            IDriverApiData driverApiData = new tbt_drivers_api_7_5.DeviceInfo();

            DeserializableIoctl ioctl_GetDeviceInfo = new DeserializableIoctl(m_adapter, ApplicationIoctlDefs.IOCTL_GET_DEVICE_INFO, 512);

            if (!ioctl_GetDeviceInfo.Retrieve(ref driverApiData))
            {
                return null;
            }

            // Driver build details, controller identity and capability fields are copied one to
            // one with no conversion.
            hostControllerInfo.driverVersion.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_driverVersion;
            hostControllerInfo.driverBuildTime.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_driverBuildTime;
            hostControllerInfo.driverBuildDate.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_driverBuildDate;
            hostControllerInfo.driverBuildGitHash.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_driverBuildGitHash;
            hostControllerInfo.driverBuildConfiguration.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_driverBuildConfiguration;
            hostControllerInfo.driverBuildPlatform.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_driverBuildPlatform;
            hostControllerInfo.hostControllerName.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_hostControllerName;
            hostControllerInfo.hostControllerDeviceId.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_hostControllerDeviceId;
            hostControllerInfo.busDeviceFunction.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_busDeviceFunction;
            hostControllerInfo.numberOfPorts.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_numberOfPorts;
            hostControllerInfo.thunderboltGeneration.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_thunderboltGeneration;
            hostControllerInfo.inSafeMode.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_inSafeMode;
            hostControllerInfo.hostRouterInfoValid.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_hostRouterInfoValid;
            hostControllerInfo.firmwareVersion.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_firmwareVersion;
            hostControllerInfo.ProtocolVersion.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_ProtocolVersion;
            hostControllerInfo.hostSupportsExternalGPU.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_hostSupportsExternalGPU;
            // The RTD3 state is converted through int, so the proxy enum member with the same
            // number is chosen.
            hostControllerInfo.RTD3State.Value = (Rtd3State)(int)(driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_RTD3State;
            hostControllerInfo.nativeEnabled.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_nativeEnabled;
            hostControllerInfo.preBootSupported.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_preBootSupported;
            hostControllerInfo.NumBootAcl.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_NumBootAcl;
            // Security levels of 5 or more are reported as 255 and lower levels pass through. For
            // example, 4 stays 4 and 6 becomes 255.
            hostControllerInfo.securityLevel.Value = (SecurityLevel)(byte)((driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_securityLevel >= 5 ? 255 : (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_securityLevel);
            hostControllerInfo.initializing.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_initializing;
            hostControllerInfo.numOpenedDriverHandles.Value = (driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_numOpenedDriverHandles;
            // Three bits of m_flags are decoded independently: mask 1 is auto-connect, mask 2 is
            // kernel DMA protection enabled, and mask 4 is kernel DMA protection info valid. For
            // m_flags = 6 the results are false, true, true; for m_flags = 1 they are true, false,
            // false.
            hostControllerInfo.autoConnectEnabled.Value = (((driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_flags & 1) != 0);
            hostControllerInfo.kernelDmaProtectionEnabled.Value = (((driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_flags & 2) != 0);
            hostControllerInfo.kernelDmaProtectionInfoValid.Value = (((driverApiData as tbt_drivers_api_7_5.DeviceInfo).m_flags & 4) != 0);

            return hostControllerInfo;
        }
    }
}
