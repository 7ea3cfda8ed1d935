/*
 * Reports host controller and driver details: build information, controller identity, port counts,
 * firmware, power and security settings, and status flags. Data flows one way only: _Deserialize
 * fills every field in a fixed order, and _Serialize always returns false.
 */
using System;

namespace tbt_drivers_api_7_14
{
    public class DeviceInfo : tbt_drivers_api.IDriverApiData
    {
        /// <summary>
        /// Bits for m_flags: 0x1, 0x2 and 0x4. The first three fields of this record are all driver
        /// build strings.
        /// </summary>
        [Flags]
        public enum DeviceInfoFlags
        {
            AutoConnectEnabled = 0x1,
            kernelDmaProtectionEnabled = 0x2,
            kernelDmaProtectionInfoValid = 0x4,
        }
        /// <summary>
        /// These six strings lead the record and must be read before the controller fields.
        /// </summary>
        public String m_driverVersion;
        public String m_driverBuildTime;
        public String m_driverBuildDate;
        public String m_driverBuildGitHash;
        public String m_driverBuildConfiguration;
        public String m_driverBuildPlatform;

        public String m_hostControllerName;              // The host controller name
        public uint m_hostControllerDeviceId;          // The host controller device ID
        public String m_busDeviceFunction;
        public uint m_numberOfPorts;                   // # of ports in this host controller
        public uint m_thunderboltGeneration;           // The host controller's Thunderbolt generation
        public bool m_inSafeMode;                      // Whether the host controller is in safe mode or not
        public bool m_hostRouterInfoValid;
        public String m_firmwareVersion;                // Host firmware version (NVM)
        public uint m_ProtocolVersion;
        public bool m_hostSupportsExternalGPU;
        public uint m_RTD3State;
        public bool m_nativeEnabled;
        public bool m_preBootSupported;
        public uint m_NumBootAcl;
        public uint m_securityLevel;
        public uint m_initializing;
        public uint m_numOpenedDriverHandles;
        /// <summary>
        /// A raw bitmask that is stored as it arrives. DeviceInfoFlags names the bits 0x1, 0x2 and
        /// 0x4.
        /// </summary>
        public uint m_flags;
        public uint m_enabledPorts;

        public String m_reservedStr1;
        public String m_reservedStr2;


        public DeviceInfo() : base(3)
        {
        }

        /// <summary>
        /// Serialization is not supported for this record, so any attempt to serialize it reports
        /// failure.
        /// </summary>
        public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
        {
            return false;
        }

        /// <summary>
        /// Reads 27 fields in the exact wire order. Because &amp; does not short-circuit, a failed
        /// read does not skip the later ones, but the method returns false.
        /// </summary>
        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            return inputStream.Read(ref m_driverVersion) &
                    inputStream.Read(ref m_driverBuildTime) &
                    inputStream.Read(ref m_driverBuildDate) &
                    inputStream.Read(ref m_driverBuildGitHash) &
                    inputStream.Read(ref m_driverBuildConfiguration) &
                    inputStream.Read(ref m_driverBuildPlatform) &
                    inputStream.Read(ref m_hostControllerName) &
                    inputStream.Read(ref m_hostControllerDeviceId) &
                    inputStream.Read(ref m_busDeviceFunction) &
                    inputStream.Read(ref m_numberOfPorts) &
                    inputStream.Read(ref m_thunderboltGeneration) &
                    inputStream.Read(ref m_inSafeMode) &
                    inputStream.Read(ref m_hostRouterInfoValid) &
                    inputStream.Read(ref m_firmwareVersion) &
                    inputStream.Read(ref m_ProtocolVersion) &
                    inputStream.Read(ref m_hostSupportsExternalGPU) &
                    inputStream.Read(ref m_RTD3State) &
                    inputStream.Read(ref m_nativeEnabled) &
                    inputStream.Read(ref m_preBootSupported) &
                    inputStream.Read(ref m_NumBootAcl) &
                    inputStream.Read(ref m_securityLevel) &
                    inputStream.Read(ref m_initializing) &
                    inputStream.Read(ref m_numOpenedDriverHandles) &
                    inputStream.Read(ref m_flags) &
                    inputStream.Read(ref m_enabledPorts) &
                    inputStream.Read(ref m_reservedStr1) &
                    inputStream.Read(ref m_reservedStr2);
        }
    }
}
