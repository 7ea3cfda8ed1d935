/*
 * Builds host controller information from the 7.14 device-info reply, replacing the older query.
 * One IOCTL with no input fills a DeviceInfo struct, and each field is then copied into a new
 * HostControllerInfo. Numeric state and security values are cast to enums, and a flags word is
 * split into three booleans.
 */
using TbtDeviceAdapter;
using tbt_drivers_api;
using DeviceInfo = tbt_drivers_api_7_14.DeviceInfo;

namespace ThunderboltUwdProxy
{
    class DriverApiProxy_7_14 : DriverApiProxy_7_13
    {
        public DriverApiProxy_7_14(IDeviceAdapter adapter) : base(adapter)
        { }

        /// <summary>
        /// The result object is created before the IOCTL and discarded if the IOCTL fails, so the
        /// caller gets null rather than a partly filled object.
        /// </summary>
        public override HostControllerInfo GetHostControllerInfo()
        {
            HostControllerInfo hostControllerInfo = new HostControllerInfo();

            IDriverApiData outputData = new DeviceInfo();

            DeserializableIoctl deviceInfoRetriever = new DeserializableIoctl(m_adapter, ApplicationIoctlDefs.IOCTL_GET_DEVICE_INFO, 512);

            if (!deviceInfoRetriever.Retrieve(ref outputData, 10))
            {
                return null;
            }

            // outputData is one deserialized DeviceInfo. Each line casts the same reference again,
            // so every field comes from a single reply.
            hostControllerInfo.driverVersion.Value = ((DeviceInfo)outputData).m_driverVersion;
            hostControllerInfo.driverBuildTime.Value = ((DeviceInfo)outputData).m_driverBuildTime;
            hostControllerInfo.driverBuildDate.Value = ((DeviceInfo)outputData).m_driverBuildDate;
            hostControllerInfo.driverBuildGitHash.Value = ((DeviceInfo)outputData).m_driverBuildGitHash;
            hostControllerInfo.driverBuildConfiguration.Value = ((DeviceInfo)outputData).m_driverBuildConfiguration;
            hostControllerInfo.driverBuildPlatform.Value = ((DeviceInfo)outputData).m_driverBuildPlatform;
            hostControllerInfo.hostControllerName.Value = ((DeviceInfo)outputData).m_hostControllerName;
            hostControllerInfo.hostControllerDeviceId.Value = ((DeviceInfo)outputData).m_hostControllerDeviceId;
            hostControllerInfo.busDeviceFunction.Value = ((DeviceInfo)outputData).m_busDeviceFunction;
            hostControllerInfo.numberOfPorts.Value = ((DeviceInfo)outputData).m_numberOfPorts;
            hostControllerInfo.thunderboltGeneration.Value = ((DeviceInfo)outputData).m_thunderboltGeneration;
            hostControllerInfo.inSafeMode.Value = ((DeviceInfo)outputData).m_inSafeMode;
            hostControllerInfo.hostRouterInfoValid.Value = ((DeviceInfo)outputData).m_hostRouterInfoValid;
            hostControllerInfo.firmwareVersion.Value = ((DeviceInfo)outputData).m_firmwareVersion;
            hostControllerInfo.ProtocolVersion.Value = ((DeviceInfo)outputData).m_ProtocolVersion;
            hostControllerInfo.hostSupportsExternalGPU.Value = ((DeviceInfo)outputData).m_hostSupportsExternalGPU;
            // This cast and the security level cast below are unchecked. A value the enum does not
            // define is kept as its raw number rather than rejected.
            hostControllerInfo.RTD3State.Value = (Rtd3State)((DeviceInfo)outputData).m_RTD3State;
            hostControllerInfo.nativeEnabled.Value = ((DeviceInfo)outputData).m_nativeEnabled;
            hostControllerInfo.preBootSupported.Value = ((DeviceInfo)outputData).m_preBootSupported;
            hostControllerInfo.NumBootAcl.Value = ((DeviceInfo)outputData).m_NumBootAcl;
            hostControllerInfo.securityLevel.Value = (SecurityLevel)((DeviceInfo)outputData).m_securityLevel;
            hostControllerInfo.initializing.Value = ((DeviceInfo)outputData).m_initializing;
            hostControllerInfo.numOpenedDriverHandles.Value = ((DeviceInfo)outputData).m_numOpenedDriverHandles;
            // Bits 0, 1 and 2 of m_flags become auto-connect, kernel DMA protection enabled, and
            // kernel DMA protection info valid. For example, flags 5 (binary 101) gives true,
            // false, true. Higher bits are ignored.
            hostControllerInfo.autoConnectEnabled.Value = (((DeviceInfo)outputData).m_flags & 1u) != 0;
            hostControllerInfo.kernelDmaProtectionEnabled.Value = (((DeviceInfo)outputData).m_flags & 2u) != 0;
            hostControllerInfo.kernelDmaProtectionInfoValid.Value = (((DeviceInfo)outputData).m_flags & 4u) != 0;
            hostControllerInfo.enabledPorts.Value = ((DeviceInfo)outputData).m_enabledPorts;

            return hostControllerInfo;
        }
    }
}
