/*
 * Defines the request and reply records for reading NVM. The request carries a route string, an
 * offset and a length, and the reply carries the bytes read. Both end with the same reserved
 * block, and each deserializer reads fields in the same order its serializer writes them.
 */
namespace tbt_drivers_api_7_2
{
    /// <summary>
    /// Request to read NVM: the route string selects the target, and the offset and length select
    /// the byte range.
    /// </summary>
    public class ReadNvmIoctlInputData : tbt_drivers_api.IDriverApiData
    {
        public byte[] m_routeString;
        public uint m_offset;
        public uint m_length;
        public uint m_reserved1;
        public uint m_reserved2;
        public uint m_reserved3;
        public uint m_reserved4;
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";

        public ReadNvmIoctlInputData() : base(1)
        {
        }

        /// <summary>
        /// Order is route string, offset, length, four reserved words, then two reserved strings.
        /// Every write is attempted even after a failure.
        /// </summary>
        public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
        {
            return outputStream.WriteField(m_routeString) &
            outputStream.Write(m_offset) &
            outputStream.Write(m_length) &
            outputStream.Write(m_reserved1) &
            outputStream.Write(m_reserved2) &
            outputStream.Write(m_reserved3) &
            outputStream.Write(m_reserved4) &
            outputStream.Write(m_reservedStr1) &
            outputStream.Write(m_reservedStr2);
        }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            return inputStream.ReadByteVector(ref m_routeString) &
            inputStream.Read(ref m_offset) &
            inputStream.Read(ref m_length) &
            inputStream.Read(ref m_reserved1) &
            inputStream.Read(ref m_reserved2) &
            inputStream.Read(ref m_reserved3) &
            inputStream.Read(ref m_reserved4) &
            inputStream.Read(ref m_reservedStr1) &
            inputStream.Read(ref m_reservedStr2);
        }
    }

    /// <summary>
    /// Reply holding the NVM bytes that were read, followed by the reserved block.
    /// </summary>
    public class ReadNvmIoctlOutputData : tbt_drivers_api.IDriverApiData
    {
        public byte[] m_data;
        public uint m_reserved1;
        public uint m_reserved2;
        public uint m_reserved3;
        public uint m_reserved4;
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";

        public ReadNvmIoctlOutputData() : base(1)
        {
        }

        public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
        {
            return outputStream.WriteField(m_data) &
                outputStream.Write(m_reserved1) &
                outputStream.Write(m_reserved2) &
                outputStream.Write(m_reserved3) &
                outputStream.Write(m_reserved4) &
                outputStream.Write(m_reservedStr1) &
                outputStream.Write(m_reservedStr2);
        }

        /// <summary>
        /// Reads the data as a byte vector, then the reserved block. It returns true only if every
        /// read succeeds.
        /// </summary>
        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            return inputStream.ReadByteVector(ref m_data) &
                inputStream.Read(ref m_reserved1) &
                inputStream.Read(ref m_reserved2) &
                inputStream.Read(ref m_reserved3) &
                inputStream.Read(ref m_reserved4) &
                inputStream.Read(ref m_reservedStr1) &
                inputStream.Read(ref m_reservedStr2);
        }
    }
}
