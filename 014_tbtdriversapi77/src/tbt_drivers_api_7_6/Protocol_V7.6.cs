/*
 * Adds the 7.6 message types for reading a router's NVM and for querying its NVM version, built on
 * the same IDriverApiData field streaming as 7.5. Each type writes or reads its fields in a fixed
 * order and joins the results with non-short-circuit &, so every field is processed and one
 * failure makes the whole result false. The read-NVM input and output types can both serialize and
 * deserialize, in the same order. The version query input is send-only, and its output can be both
 * written and read.
 */
using tbt_drivers_api;
using tbt_drivers_api_7_6;

namespace tbt_drivers_api_7_6
{

    /// <summary>
    /// Describes the request for an NVM read: the target route string, then the offset and length,
    /// then the reserved block.
    /// </summary>
    public class ReadNvmIoctlInputData : IDriverApiData
    {
        public byte[]   m_routeString;
        public uint     m_offset;
        public uint     m_length;
        public uint     m_reserved1;
        public uint     m_reserved2;
        public uint     m_reserved3;
        public uint     m_reserved4;
        public string   m_reservedStr1   = "Reserved";
        public string   m_reservedStr2   = "Reserved";

        public ReadNvmIoctlInputData() : base(1)
        {
        }


        /// <summary>
        /// The route string goes first as a length-carrying byte field, followed by offset and
        /// length. _Deserialize reads the fields back in exactly this order.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return  outputStream.WriteField(m_routeString) &
                    outputStream.Write(m_offset) &
                    outputStream.Write(m_length) &
                    outputStream.Write(m_reserved1) &
                    outputStream.Write(m_reserved2) &
                    outputStream.Write(m_reserved3) &
                    outputStream.Write(m_reserved4) &
                    outputStream.Write(m_reservedStr1) &
                    outputStream.Write(m_reservedStr2);
        }

        /// <summary>
        /// Mirrors _Serialize. Changing either method's order without the other breaks the round
        /// trip.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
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
    /// The reply to an NVM read: the bytes that were read, followed by the reserved block.
    /// </summary>
    public class ReadNvmIoctlOutputData : IDriverApiData
    {
        /// <summary>
        /// Written with WriteField and read with ReadByteVector, so its length travels with the
        /// data.
        /// </summary>
        public byte[]   m_data;
        public uint     m_reserved1;
        public uint     m_reserved2;
        public uint     m_reserved3;
        public uint     m_reserved4;
        public string   m_reservedStr1   = "Reserved";
        public string   m_reservedStr2   = "Reserved";

        public ReadNvmIoctlOutputData() : base(1)
        {
        }


        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return outputStream.WriteField(m_data) &
                    outputStream.Write(m_reserved1) &
                    outputStream.Write(m_reserved2) &
                    outputStream.Write(m_reserved3) &
                    outputStream.Write(m_reserved4) &
                    outputStream.Write(m_reservedStr1) &
                    outputStream.Write(m_reservedStr2);
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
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


    /// <summary>
    /// A send-only request naming the router whose NVM version is wanted. Its _Deserialize always
    /// reports false.
    /// </summary>
    public class GetRouterNvmVersionInput : IDriverApiData
    {
        public byte[] m_routeString;
        public uint m_reserved1;
        public uint m_reserved2;
        public uint m_reserved3;
        public uint m_reserved4;
        public string m_reservedStr1   = "Reserved";
        public string m_reservedStr2   = "Reserved";

        public GetRouterNvmVersionInput() : base(1)
        {
        }


        /// <summary>
        /// The base output comes first, then the route string, then the reserved block.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return  base._Serialize(outputStream) &
                outputStream.WriteField(m_routeString) &
                outputStream.Write(m_reserved1) &
                outputStream.Write(m_reserved2) &
                outputStream.Write(m_reserved3) &
                outputStream.Write(m_reserved4) &
                outputStream.Write(m_reservedStr1) &
                outputStream.Write(m_reservedStr2);
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }
    }

    /// <summary>
    /// The NVM version reply, with major and minor as separate uint values followed by the reserved
    /// block.
    /// </summary>
    public class GetRouterNvmVersionOutput : IDriverApiData
    {
        public uint m_major;
        public uint m_minor;
        public uint m_reserved1;
        public uint m_reserved2;
        public uint m_reserved3;
        public uint m_reserved4;
        public string m_reservedStr1   = "Reserved";
        public string m_reservedStr2   = "Reserved";

        public GetRouterNvmVersionOutput() : base(1)
        {
        }


        /// <summary>
        /// Writes the base output ahead of the major and minor values.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return  base._Serialize(outputStream) &
                    outputStream.Write(m_major) &
                    outputStream.Write(m_minor) &
                    outputStream.Write(m_reserved1) &
                    outputStream.Write(m_reserved2) &
                    outputStream.Write(m_reserved3) &
                    outputStream.Write(m_reserved4) &
                    outputStream.Write(m_reservedStr1) &
                    outputStream.Write(m_reservedStr2);
        }

        /// <summary>
        /// Reads major, minor and the reserved block in order. No base call comes before them.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return inputStream.Read(ref m_major) &
                    inputStream.Read(ref m_minor) &
                    inputStream.Read(ref m_reserved1) &
                    inputStream.Read(ref m_reserved2) &
                    inputStream.Read(ref m_reserved3) &
                    inputStream.Read(ref m_reserved4) &
                    inputStream.Read(ref m_reservedStr1) &
                    inputStream.Read(ref m_reservedStr2);
        }
    }
}
