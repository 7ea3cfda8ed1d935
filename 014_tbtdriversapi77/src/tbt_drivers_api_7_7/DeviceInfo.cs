/*
 * Holds the driver and host controller status reply, read field by field from the input stream;
 * writing it is not supported. The order in _Deserialize is the order in the stream, so inserting,
 * removing or moving a field changes where every later field is read from. Strings, UInt32 values
 * and Booleans are interleaved, and each is parsed by the Read overload that matches its declared
 * type.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using tbt_drivers_api;

    public class DeviceInfo : IDriverApiData
    {
        public String m_driverVersion;
        public String m_driverBuildTime;
        public String m_driverBuildDate;
        public String m_driverBuildGitHash;
        public String m_driverBuildConfiguration;
        public String m_driverBuildPlatform;
        public String m_hostControllerName;
        public UInt32 m_hostControllerDeviceId;
        public String m_busDeviceFunction;
        public UInt32 m_numberOfPorts;
        public UInt32 m_thunderboltGeneration;
        public Boolean m_inSafeMode;
        public Boolean m_hostRouterInfoValid;
        public String m_firmwareVersion;
        public UInt32 m_ProtocolVersion;
        public Boolean m_hostSupportsExternalGPU;
        public UInt32 m_RTD3State;
        public Boolean m_nativeEnabled;
        public Boolean m_preBootSupported;
        public UInt32 m_NumBootAcl;
        public UInt32 m_securityLevel;
        public UInt32 m_initializing;
        public UInt32 m_numOpenedDriverHandles;
        public UInt32 m_flags;
        public UInt32 m_reserved4;
        public String m_reservedStr1;
        public String m_reservedStr2;

        /// <summary>
        /// The bits combine: a mask of 0x5 has AutoConnectEnabled and kernelDmaProtectionInfoValid
        /// set and kernelDmaProtectionEnabled clear.
        /// </summary>
        [Flags]
        public enum DeviceInfoFlags
        {
            AutoConnectEnabled = 0x00000001,
            kernelDmaProtectionEnabled = 0x00000002,
            kernelDmaProtectionInfoValid = 0x00000004
        }


        /// <summary>
        /// Passes data version 3 to the base.
        /// </summary>
        public DeviceInfo() :
            base(3)
        {
        }

        /// <summary>
        /// Only reading is supported for this record, so serializing always reports failure.
        /// </summary>
        public override Boolean _Serialize(DriverApiOutputStream outputStream)
        {
            return false;
        }

        public override Boolean _Deserialize(DriverApiInputStream inputStream)
        {
            // The C# type of each ref field selects the Read overload, so changing a field's type
            // changes how it is parsed. The & operator keeps every read running after a failure
            // and gives true only if all 27 succeed.
            return (inputStream.Read(ref m_driverVersion) &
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
                inputStream.Read(ref m_reserved4) &
                inputStream.Read(ref m_reservedStr1) &
                inputStream.Read(ref m_reservedStr2)
                );
        }
    }
}
