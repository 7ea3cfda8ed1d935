/*
 * Adapts the 7_2 driver interface for the proxy. Each method builds a typed ioctl wrapper over the
 * shared m_adapter, fills a driver request struct, runs it, and turns the reply into the proxy's
 * own types or a success flag. GetHostControllerInfo flattens the 7_2 DeviceInfo reply into a
 * HostControllerInfo, and GetControlDeviceSymbolicLink decodes a UTF-16 name. The two RTD3 methods
 * share one control ioctl and are told apart by the input type field. The power resource id that
 * GetRtd3PowerResource hands out through its ref argument is the value ReturnRtd3PowerResource
 * sends back. Members not overridden here come from DriverApiProxy_7_1.
 */
using System.Text;
using tbt_drivers_api;

namespace ThunderboltUwdProxy
{
    class DriverApiProxy_7_2 : DriverApiProxy_7_1
    {
        public DriverApiProxy_7_2(TbtDeviceAdapter.IDeviceAdapter adapter) : base(adapter)
        {
        }


        /// <summary>
        /// Fills a new HostControllerInfo from one IOCTL_GET_DEVICE_INFO call decoded as a 7_2
        /// DeviceInfo. It returns null if retrieval fails, so callers never get a half-filled
        /// object.
        /// </summary>
        public override HostControllerInfo GetHostControllerInfo()
        {
            HostControllerInfo hostControllerInfo = new HostControllerInfo();
            // Retrieve takes the object by ref and deserializes into it. Because it is declared as
            // IDriverApiData, each field read below casts it back to the 7_2 DeviceInfo it was
            // created as.
            IDriverApiData driverApiData = new tbt_drivers_api_7_2.DeviceInfo();

            DeserializableIoctl ioctl_GetDeviceInfo = new DeserializableIoctl(m_adapter, ApplicationIoctlDefs.IOCTL_GET_DEVICE_INFO, 512);

            if (!ioctl_GetDeviceInfo.Retrieve(ref driverApiData))
            {
                return null;
            }

            hostControllerInfo.driverVersion.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_driverVersion;
            hostControllerInfo.driverBuildTime.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_driverBuildTime;
            hostControllerInfo.driverBuildDate.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_driverBuildDate;
            hostControllerInfo.driverBuildGitHash.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_driverBuildGitHash;
            hostControllerInfo.driverBuildConfiguration.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_driverBuildConfiguration;
            hostControllerInfo.driverBuildPlatform.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_driverBuildPlatform;
            hostControllerInfo.hostControllerName.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_hostControllerName;
            hostControllerInfo.hostControllerDeviceId.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_hostControllerDeviceId;
            hostControllerInfo.busDeviceFunction.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_busDeviceFunction;
            hostControllerInfo.numberOfPorts.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_numberOfPorts;
            hostControllerInfo.thunderboltGeneration.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_thunderboltGeneration;
            hostControllerInfo.inSafeMode.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_inSafeMode;
            hostControllerInfo.hostRouterInfoValid.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_hostRouterInfoValid;
            hostControllerInfo.firmwareVersion.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_firmwareVersion;
            hostControllerInfo.ProtocolVersion.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_ProtocolVersion;
            hostControllerInfo.hostSupportsExternalGPU.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_hostSupportsExternalGPU;
            // The driver's RTD3 value goes through int, so the proxy's Rtd3State member is chosen
            // by its numeric value.
            hostControllerInfo.RTD3State.Value = (Rtd3State)(int)(driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_RTD3State;
            hostControllerInfo.nativeEnabled.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_nativeEnabled;
            hostControllerInfo.preBootSupported.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_preBootSupported;
            hostControllerInfo.NumBootAcl.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_NumBootAcl;
            // Security levels 0 to 4 pass through unchanged, and any value of 5 or more is folded
            // into 255 before the byte is cast to SecurityLevel. For example, 3 stays 3 and 7
            // becomes 255.
            hostControllerInfo.securityLevel.Value = (SecurityLevel)(byte)((driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_securityLevel >= 5 ? 255 : (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_securityLevel);
            hostControllerInfo.initializing.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_initializing;
            hostControllerInfo.numOpenedDriverHandles.Value = (driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_numOpenedDriverHandles;


            // Only bit 0 of m_flags is read here. Flags 0x1 or 0x3 give autoConnectEnabled true,
            // and 0x2 gives false.
            if (((driverApiData as tbt_drivers_api_7_2.DeviceInfo).m_flags & 1) != 0)
            {
                hostControllerInfo.autoConnectEnabled.Value = true;
            }
            else
            {
                hostControllerInfo.autoConnectEnabled.Value = false;
            }

            return hostControllerInfo;
        }


        /// <summary>
        /// Returns the control device's symbolic link name, or null when the read ioctl reports a
        /// nonzero status.
        /// </summary>
        public override string GetControlDeviceSymbolicLink()
        {
            ReadIoctl<tbt_drivers_api_7_2.GetControDevicelSymbolicLinkOutput> ioctl = new ReadIoctl<tbt_drivers_api_7_2.GetControDevicelSymbolicLinkOutput>(m_adapter,
                ApplicationIoctlDefs.IOCTL_GET_CONTROL_DEVICE_SYMBOLIC_LINK);
            tbt_drivers_api_7_2.GetControDevicelSymbolicLinkOutput output = new tbt_drivers_api_7_2.GetControDevicelSymbolicLinkOutput();

            if (ioctl.Read(ref output) == 0)
            {
                // The name buffer holds UTF-16LE text padded with NUL characters, so the whole
                // buffer is decoded and the trailing NULs are trimmed off.
                return Encoding.Unicode.GetString(output.name, 0, output.name.Length).TrimEnd('\0');
            }

            return null;
        }

        /// <summary>
        /// Asks the driver for an RTD3 power resource. On success the driver's id is written to
        /// uniqueId and true is returned. On failure uniqueId keeps the caller's value and false is
        /// returned.
        /// </summary>
        public override bool GetRtd3PowerResource(ref ulong uniqueId)
        {
            WriteReadIoctl<tbt_drivers_api_7_2.Rtd3CtontrolInputData, tbt_drivers_api_7_2.Rtd3CtontrolOutputData> ioctl = new WriteReadIoctl<tbt_drivers_api_7_2.Rtd3CtontrolInputData, tbt_drivers_api_7_2.Rtd3CtontrolOutputData>(m_adapter,
                ApplicationIoctlDefs.IOCTL_RTD3_CONTROL);
            tbt_drivers_api_7_2.Rtd3CtontrolInputData input = new tbt_drivers_api_7_2.Rtd3CtontrolInputData();
            tbt_drivers_api_7_2.Rtd3CtontrolOutputData output = new tbt_drivers_api_7_2.Rtd3CtontrolOutputData();

            input.type = (uint)tbt_drivers_api_7_2.Rtd3CtontrolInputData.Rtd3ControlType.GetPowerResource;

            if (ioctl.Run(input, ref output) == 0)
            {
                uniqueId = output.uniqueId;

                return true;
            }

            return false;

        }

        /// <summary>
        /// Releases the RTD3 power resource identified by uniqueId by reusing IOCTL_RTD3_CONTROL
        /// with the ReturnPowerResource type. The output struct is required by the write-read
        /// wrapper, but nothing in it is read.
        /// </summary>
        public override bool ReturnRtd3PowerResource(ulong uniqueId)
        {
            WriteReadIoctl<tbt_drivers_api_7_2.Rtd3CtontrolInputData, tbt_drivers_api_7_2.Rtd3CtontrolOutputData> ioctl = new WriteReadIoctl<tbt_drivers_api_7_2.Rtd3CtontrolInputData, tbt_drivers_api_7_2.Rtd3CtontrolOutputData>(m_adapter,
                ApplicationIoctlDefs.IOCTL_RTD3_CONTROL);
            tbt_drivers_api_7_2.Rtd3CtontrolInputData input = new tbt_drivers_api_7_2.Rtd3CtontrolInputData();
            tbt_drivers_api_7_2.Rtd3CtontrolOutputData output = new tbt_drivers_api_7_2.Rtd3CtontrolOutputData();

            input.type = (uint)tbt_drivers_api_7_2.Rtd3CtontrolInputData.Rtd3ControlType.ReturnPowerResource;
            input.takePowerUniqueId = uniqueId;

            if (ioctl.Run(input, ref output) == 0)
            {
                return true;
            }

            return false;
        }
    }
}
