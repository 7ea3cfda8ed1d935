/*
 * Describes a host router node in the topology as read from the driver. TopologyNodeInfo reads the
 * shared route string and node type first, and this class then reads its capability, security and
 * NVM version fields in the order listed in _Deserialize. Every read is attempted, and any failure
 * only turns the result false.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using tbt_drivers_api;

    public class HostRouterInfo : TopologyNodeInfo
    {
        public String m_deviceId;
        public Boolean m_hostSupportsExternalGPU;
        public Boolean m_RTD3Capable;
        public Boolean m_nativeEnabled;
        /// <summary>
        /// These are declared as Byte, while DeviceInfo reads similarly named fields as Boolean and
        /// UInt32. Because the declared type selects the Read overload, changing them to match
        /// DeviceInfo would change how they are parsed.
        /// </summary>
        public Byte m_preBootSupported;
        public Byte m_ProtocolVersion;
        public Byte m_NumBootAcl;
        public UInt32 m_securityLevel;
        public Byte m_NvmMajorVersion;
        public Byte m_NvmMinorVersion;
        public Boolean m_AllowOnly1stDepthUsbDevice;
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        public String m_reservedStr1;
        public String m_reservedStr2;

        /// <summary>
        /// Passes data version 5 up through TopologyNodeInfo to the base.
        /// </summary>
        public HostRouterInfo() : base(5)
        {
        }

        public override Boolean _Deserialize(DriverApiInputStream inputStream)
        {
            // The shared node fields are read first. The & operator keeps every later read running
            // after a failure and gives true only if all succeed.
            return (base._Deserialize(inputStream) &
                    inputStream.Read(ref m_deviceId) &
                    inputStream.Read(ref m_hostSupportsExternalGPU) &
                    inputStream.Read(ref m_RTD3Capable) &
                    inputStream.Read(ref m_nativeEnabled) &
                    inputStream.Read(ref m_preBootSupported) &
                    inputStream.Read(ref m_ProtocolVersion) &
                    inputStream.Read(ref m_NumBootAcl) &
                    inputStream.Read(ref m_securityLevel) &
                    inputStream.Read(ref m_NvmMajorVersion) &
                    inputStream.Read(ref m_NvmMinorVersion) &
                    inputStream.Read(ref m_AllowOnly1stDepthUsbDevice) &
                    inputStream.Read(ref m_reserved1) &
                    inputStream.Read(ref m_reserved2) &
                    inputStream.Read(ref m_reserved3) &
                    inputStream.Read(ref m_reserved4) &
                    inputStream.Read(ref m_reservedStr1) &
                    inputStream.Read(ref m_reservedStr2)
                    );
        }

    }
}
