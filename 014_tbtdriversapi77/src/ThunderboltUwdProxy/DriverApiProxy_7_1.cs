/*
 * Extends the 7_0 proxy with two additions: the device-info reply's count of opened driver
 * handles, copied into HostControllerInfo, and a working snapshot IOCTL. GetHostControllerInfo
 * repeats the base field copy in full instead of calling it, so any change to the base mapping has
 * to be made here as well. Everything not overridden, including topology, events and firmware
 * update, is inherited unchanged.
 */
namespace ThunderboltUwdProxy
{
    /// <summary>
    /// Adds no state. The adapter goes to the 7_0 constructor, which passes it on to
    /// DriverApiProxy.
    /// </summary>
    internal class DriverApiProxy_7_1 : DriverApiProxy_7_0
    {
        public DriverApiProxy_7_1(TbtDeviceAdapter.IDeviceAdapter adapter)
            : base(adapter)
        {
        }

        /// <summary>
        /// Uses the same IOCTL_GET_DEVICE_INFO call, size argument and null-on-failure rule as the
        /// 7_0 version.
        /// </summary>
        public override HostControllerInfo GetHostControllerInfo()
        {
            HostControllerInfo info = new HostControllerInfo();
            tbt_drivers_api.IDriverApiData outData = new tbt_drivers_api_7_2.DeviceInfo();
            tbt_drivers_api.DeserializableIoctl deserializableIoctl = new tbt_drivers_api.DeserializableIoctl(m_adapter, tbt_drivers_api.ApplicationIoctlDefs.IOCTL_GET_DEVICE_INFO, 512);
            if (!deserializableIoctl.Retrieve(ref outData))
            {
                return null;
            }

            info.driverVersion.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_driverVersion;
            info.driverBuildTime.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_driverBuildTime;
            info.driverBuildDate.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_driverBuildDate;
            info.driverBuildGitHash.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_driverBuildGitHash;
            info.driverBuildConfiguration.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_driverBuildConfiguration;
            info.driverBuildPlatform.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_driverBuildPlatform;
            info.hostControllerName.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_hostControllerName;
            info.hostControllerDeviceId.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_hostControllerDeviceId;
            info.busDeviceFunction.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_busDeviceFunction;
            info.numberOfPorts.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_numberOfPorts;
            info.thunderboltGeneration.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_thunderboltGeneration;
            info.inSafeMode.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_inSafeMode;
            info.hostRouterInfoValid.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_hostRouterInfoValid;
            info.firmwareVersion.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_firmwareVersion;
            info.ProtocolVersion.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_ProtocolVersion;
            info.hostSupportsExternalGPU.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_hostSupportsExternalGPU;
            info.RTD3State.Value = (Rtd3State)((tbt_drivers_api_7_2.DeviceInfo)outData).m_RTD3State;
            info.nativeEnabled.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_nativeEnabled;
            info.preBootSupported.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_preBootSupported;
            info.NumBootAcl.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_NumBootAcl;
            // Levels of 5 or more still become 255, as in 7_0.
            info.securityLevel.Value = (SecurityLevel)((((tbt_drivers_api_7_2.DeviceInfo)outData).m_securityLevel >= 5) ? 255 : ((tbt_drivers_api_7_2.DeviceInfo)outData).m_securityLevel);
            info.initializing.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_initializing;
            // This is the one field the 7_0 version does not copy.
            info.numOpenedDriverHandles.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_numOpenedDriverHandles;

            return info;
        }

        public override bool Snapshot()
        {
            // Unlike 7_0, which returns false, this sends IOCTL_SNAPSHOT with no input or output
            // buffers and returns the adapter's result.
            return m_adapter.IoControl((TbtDeviceAdapter.IoctlCode)tbt_drivers_api.ApplicationIoctlDefs.IOCTL_SNAPSHOT, System.IntPtr.Zero, 0, System.IntPtr.Zero, 0);
        }

        public override bool RunPowerCycle()
        {
            // Behaves the same as the inherited version: it sends IOCTL_POWER_CYCLE with empty
            // buffers.
            return m_adapter.IoControl((TbtDeviceAdapter.IoctlCode)tbt_drivers_api.ApplicationIoctlDefs.IOCTL_POWER_CYCLE, System.IntPtr.Zero, 0, System.IntPtr.Zero, 0);
        }
    }
}
