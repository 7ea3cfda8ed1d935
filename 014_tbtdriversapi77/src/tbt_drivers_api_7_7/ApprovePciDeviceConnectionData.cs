/*
 * Builds the request that tells the driver to reject or approve a PCI device connection; only the
 * serialize direction is overridden here. The base serializer writes the request type and route
 * string, and this class then adds its own fields in a fixed order.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using tbt_drivers_api;

    public class ApprovePciDeviceConnectionData : DeviceApiData
    {
        /// <summary>
        /// Members take implicit values 0 to 3 in declaration order, so ApprovedAlways is written
        /// as the UInt32 value 2 by the cast in _Serialize.
        /// </summary>
        public enum ApprovalTypes
        {
            Rejected,
            ApprovedOnce,
            ApprovedAlways,
            ApprovedAlwaysAddToPreBoot
        }

        public Byte[] m_uniqueID;
        public Byte m_ConnectionID;
        public ApprovalTypes m_approvalType;
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        public String m_reservedStr1 ="Reserved";
        public String m_reservedStr2 = "Reserved";

        /// <summary>
        /// Passes data version 3 to the base and tags the request as PciDeviceConnectionConfig, the
        /// value the base serializer writes first.
        /// </summary>
        public ApprovePciDeviceConnectionData() :
            base(3)
        {
            m_type = Type.PciDeviceConnectionConfig;
        }

        public override Boolean _Serialize(DriverApiOutputStream outputStream)
        {
            // The non-short-circuit & runs every write even after one fails, and the result is
            // true only if all of them succeed.
            return (base._Serialize(outputStream) &
                    outputStream.WriteField(m_uniqueID) &
                    outputStream.Write(m_ConnectionID) &
                    outputStream.Write((UInt32)m_approvalType) &
                    outputStream.Write(m_reserved1) &
                    outputStream.Write(m_reserved2) &
                    outputStream.Write(m_reserved3) &
                    outputStream.Write(m_reserved4) &
                    outputStream.Write(m_reservedStr1) &
                    outputStream.Write(m_reservedStr2)
                );
        }
    }
}
