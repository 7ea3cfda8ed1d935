/*
 * Carries version 1 I2C access data in both directions. One class is a read result holding the
 * returned bytes, and the other is a write request naming a route string, port, offset and bytes.
 * Each class writes and reads the same fields in the same order with the reserved fields last, so
 * a record written by _Serialize reads back field by field through _Deserialize.
 */
namespace tbt_drivers_api_7_3
{
    public class I2cAccessIoctlReadOutputData : tbt_drivers_api.IDriverApiData
    {
        /// <summary>
        /// The bytes returned by a read, moved as a byte vector ahead of the reserved fields.
        /// </summary>
        public byte[] m_data = null;

        public uint m_reserved1 = 0;
        public uint m_reserved2 = 0;
        public uint m_reserved3 = 0;
        public uint m_reserved4 = 0;
        /// <summary>
        /// The reserved strings start as Reserved and are replaced by whatever _Deserialize reads.
        /// </summary>
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";

        public I2cAccessIoctlReadOutputData() : base(1) { }

        public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
        {
            return outputStream.WriteField(m_data) &
                   outputStream.Write(m_reserved1) & outputStream.Write(m_reserved2) & outputStream.Write(m_reserved3) & outputStream.Write(m_reserved4) &
                   outputStream.Write(m_reservedStr1) & outputStream.Write(m_reservedStr2);
        }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            return inputStream.ReadByteVector(ref m_data) &
                   inputStream.Read(ref m_reserved1) & inputStream.Read(ref m_reserved2) & inputStream.Read(ref m_reserved3) & inputStream.Read(ref m_reserved4) &
                   inputStream.Read(ref m_reservedStr1) & inputStream.Read(ref m_reservedStr2);
        }
    }

    public class I2cAccessIoctlWriteInputData : tbt_drivers_api.IDriverApiData
    {
        public byte[] m_routeString = null;
        public uint m_port = 0;
        public uint m_offset = 0;
        public byte[] m_data = null;

        public uint m_reserved1 = 0;
        public uint m_reserved2 = 0;
        public uint m_reserved3 = 0;
        public uint m_reserved4 = 0;
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";

        public I2cAccessIoctlWriteInputData() : base(1) { }

        public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
        {
            // Route string, port and offset precede the data bytes; _Deserialize below must keep
            // this same order for the two sides to agree.
            return outputStream.WriteField(m_routeString) & outputStream.Write(m_port) & outputStream.Write(m_offset) & outputStream.WriteField(m_data) &
                   outputStream.Write(m_reserved1) & outputStream.Write(m_reserved2) & outputStream.Write(m_reserved3) & outputStream.Write(m_reserved4) &
                   outputStream.Write(m_reservedStr1) & outputStream.Write(m_reservedStr2);
        }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            // Mirrors the write order above, with each byte vector read through ReadByteVector and
            // each number through Read.
            return inputStream.ReadByteVector(ref m_routeString) & inputStream.Read(ref m_port) & inputStream.Read(ref m_offset) & inputStream.ReadByteVector(ref m_data) &
                   inputStream.Read(ref m_reserved1) & inputStream.Read(ref m_reserved2) & inputStream.Read(ref m_reserved3) & inputStream.Read(ref m_reserved4) &
                   inputStream.Read(ref m_reservedStr1) & inputStream.Read(ref m_reservedStr2);
        }
    }
}
