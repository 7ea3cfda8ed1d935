/*
 * Describes one endpoint device in the topology. It extends the shared topology node record with
 * identity, link, approval, power and security details. Deserialization reads the inherited node
 * fields first and then this class's own fields in one fixed order, so the order of the reads must
 * match the byte layout exactly.
 */
using System;

namespace tbt_drivers_api_7_12
{
    public class EndPointInfo : tbt_drivers_api_7_7.TopologyNodeInfo
    {
        /// <summary>
        /// A bit-flag enum whose only defined bit is 0x1.
        /// </summary>
        [Flags]
        public enum EndPointInfoFlags
        {
            IsUsb4Device = 0x1,
        }

        /// <summary>
        /// Implicit values from Connected = 0 up to Error = 7. Inserting a member renumbers every
        /// member after it.
        /// </summary>
        public enum State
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

        public String m_modelName;                                              // The end point model name
        public String m_vendorName;                                             // The end point vendor name
        public bool m_DeviceCertifiedForWindows;
        public bool m_LinkAggregated;
        public bool m_FirstDepthDevice;                                         // is the first depth device on the route
        /// <summary>
        /// A value of true means 20G and false means 10G.
        /// </summary>
        public bool m_LaneSpeed20G;                                             // Is the lane running with 20G or 10G (False is 10G)
        /// <summary>
        /// A variable-length identifier, read as a byte vector rather than as a fixed-size field.
        /// </summary>
        public byte[] m_uniqueID;                                               // Devices unique id
        public byte m_ConnectionID;
        public bool m_Approved; 
        public bool m_Rejected;  
        public bool m_Boot;
        public byte m_DeviceRejectionReason;
        public UInt16 m_vendorId;
        public UInt16 m_modelId;
        public byte m_controllerNum;
        public byte m_numOfControllers;                                         // Number of controllers on this device.
        public bool m_RTD3Supported;                                            // Indicates if the endpoint supports RTD3 in USB4.
        public bool m_externalGpu;
        public String m_deviceId;
        public String m_nvmVersion;
        /// <summary>
        /// These numeric fields arrive as raw uints and are stored without conversion to any enum.
        /// </summary>
        public uint m_state;
        public uint m_isInAcl;
        public uint m_devicePower;
        public uint m_securityLevel;
        public bool m_isUpdatable;
        /// <summary>
        /// Stored as a raw uint. Testing individual bits is left to the caller.
        /// </summary>
        public uint m_flags;
        public uint m_reserved2;
        public uint m_reserved3;
        public uint m_reserved4;
        public String m_reservedStr1;
        public String m_reservedStr2;


        /// <summary>
        /// Passes 5 to the base constructor chain.
        /// </summary>
        public EndPointInfo() : base(5)
        {
        }

        /// <summary>
        /// Runs base._Deserialize first, so the inherited node fields come before model name and
        /// the rest. Because &amp; does not short-circuit, all reads are attempted even after a
        /// failure, and the result is true only if every read succeeds.
        /// </summary>
        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            return base._Deserialize(inputStream) &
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
                   inputStream.Read(ref m_flags) &
                   inputStream.Read(ref m_reserved2) &
                   inputStream.Read(ref m_reserved3) &
                   inputStream.Read(ref m_reserved4) &
                   inputStream.Read(ref m_reservedStr1) &
                   inputStream.Read(ref m_reservedStr2);
        }
    }
}
