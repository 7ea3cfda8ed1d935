/*
 * Describes one device endpoint in the topology as read from the driver. TopologyNodeInfo first
 * reads the shared route string and node type, and then this class reads its own fields in stream
 * order. The unique ID is read as a byte vector. Numeric fields use the Read overload of their
 * declared type, such as UInt16 for the vendor and model IDs and Byte for the connection ID and
 * controller numbers. Changing any of those types changes how that field is parsed.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using tbt_drivers_api;

    public class EndPointInfo : TopologyNodeInfo
    {
        /// <summary>
        /// The State values are declared here, but m_state is read as a raw UInt32. Comparing the
        /// two needs a cast, and numbers with no named member can still appear.
        /// </summary>
        public enum State
        {
            Connected = 0,
            UpstreamNotTunneled = 1,
            WaitingForUserApproval = 2,
            Tunneling = 3,
            Tunneled = 4,
            Rejected = 5,
            UpdatingFirmware = 6,
            Error = 7
        }

        public String m_modelName;
        public String m_vendorName;
        public Boolean m_DeviceCertifiedForWindows;
        public Boolean m_LinkAggregated;
        public Boolean m_FirstDepthDevice;
        public Boolean m_LaneSpeed20G;
        public Byte[] m_uniqueID;
        public Byte m_ConnectionID;
        public Boolean m_Approved;
        public Boolean m_Rejected;
        public Boolean m_Boot;
        public Byte m_DeviceRejectionReason;
        public UInt16 m_vendorId;
        public UInt16 m_modelId;
        public Byte m_controllerNum;
        public Byte m_numOfControllers;
        public Boolean m_RTD3Supported;
        public Boolean m_externalGpu;
        public String m_deviceId;
        public String m_nvmVersion;
        public UInt32 m_state;
        public UInt32 m_isInAcl;
        public UInt32 m_devicePower;
        public UInt32 m_securityLevel;
        public Boolean m_isUpdatable;
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        public String m_reservedStr1;
        public String m_reservedStr2;

        /// <summary>
        /// Passes data version 5 up through TopologyNodeInfo to the base.
        /// </summary>
        public EndPointInfo() : base(5)
        {
        }

        public override Boolean _Deserialize(DriverApiInputStream inputStream)
        {
            // The base call comes first so that the shared node fields are read before the
            // endpoint fields. The & operator runs every read even after a failure and gives true
            // only if all succeed.
            return (base._Deserialize(inputStream) &
                    inputStream.Read(ref m_modelName) &
                    inputStream.Read(ref m_vendorName) &
                    inputStream.Read(ref m_DeviceCertifiedForWindows) &
                    inputStream.Read(ref m_LinkAggregated) &
                    inputStream.Read(ref m_FirstDepthDevice) &
                    inputStream.Read(ref m_LaneSpeed20G) &
                    inputStream.ReadByteVector(ref m_uniqueID) &
                    inputStream.Read(ref m_ConnectionID) &
                    inputStream.Read(ref m_Approved) &
                    inputStream.Read(ref m_Rejected) &
                    inputStream.Read(ref m_Boot) &
                    inputStream.Read(ref m_DeviceRejectionReason) &
                    inputStream.Read(ref m_vendorId) &
                    inputStream.Read(ref m_modelId) &
                    inputStream.Read(ref m_controllerNum) &
                    inputStream.Read(ref m_numOfControllers) &
                    inputStream.Read(ref m_RTD3Supported) &
                    inputStream.Read(ref m_externalGpu) &
                    inputStream.Read(ref m_deviceId) &
                    inputStream.Read(ref m_nvmVersion) &
                    inputStream.Read(ref m_state) &
                    inputStream.Read(ref m_isInAcl) &
                    inputStream.Read(ref m_devicePower) &
                    inputStream.Read(ref m_securityLevel) &
                    inputStream.Read(ref m_isUpdatable) &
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
