/*
 * Defines version 7.5 request and reply records for I2C reads and writes and for NVM reads, each
 * at data version 1. Every record reads and writes its fields in the same order in _Serialize and
 * _Deserialize. That order is addressing fields where present, a byte vector, and a trailer of
 * four UInt32 values and two reserved strings. Fields are declared after the methods, but only the
 * order of calls inside the methods sets the layout on the stream. Each method joins its calls
 * with the non-short-circuiting &, so every call runs and one failure makes the result false.
 */
using System;
using tbt_drivers_api;
namespace tbt_drivers_api_7_5
{
    /// <summary>
    /// Reply to an I2C read: the data bytes, then the reserved trailer.
    /// </summary>
    public class I2cAccessIoctlReadOutputData : IDriverApiData
    {
        public I2cAccessIoctlReadOutputData() : base(1) { }

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            // The data vector is written first through WriteField, and _Deserialize reads it back
            // first through ReadByteVector.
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

        public byte[] m_data;
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        /// <summary>
        /// Non-null defaults keep the reserved strings writable when a reply is built without
        /// setting them.
        /// </summary>
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";
    }

    /// <summary>
    /// I2C write request: route string, port and offset, then the data bytes. Unlike the read
    /// request there is no length field, because the byte vector itself holds the bytes to write.
    /// </summary>
    public class I2cAccessIoctlWriteInputData : IDriverApiData
    {
        public I2cAccessIoctlWriteInputData() : base(1) { }

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return outputStream.WriteField(m_routeString) &
                        outputStream.Write(m_port) &
                        outputStream.Write(m_offset) &
                        outputStream.WriteField(m_data) &
                        outputStream.Write(m_reserved1) &
                        outputStream.Write(m_reserved2) &
                        outputStream.Write(m_reserved3) &
                        outputStream.Write(m_reserved4) &
                        outputStream.Write(m_reservedStr1) &
                        outputStream.Write(m_reservedStr2);
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            // The reads mirror the write order exactly. Changing one method without the other
            // makes a written record read back into the wrong fields.
            return inputStream.ReadByteVector(ref m_routeString) & 
                        inputStream.Read(ref m_port) & 
                        inputStream.Read(ref m_offset) & 
                        inputStream.ReadByteVector(ref m_data) & 
                        inputStream.Read(ref m_reserved1) & 
                        inputStream.Read(ref m_reserved2) & 
                        inputStream.Read(ref m_reserved3) & 
                        inputStream.Read(ref m_reserved4) & 
                        inputStream.Read(ref m_reservedStr1) & 
                        inputStream.Read(ref m_reservedStr2);
        }

        public byte[] m_routeString;
        /// <summary>
        /// Port and offset use the UInt32 overloads, as in the I2C read request of version 7.4.
        /// </summary>
        public UInt32 m_port;
        public UInt32 m_offset;
        public byte[] m_data;
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";
    }

    /// <summary>
    /// NVM read request: route string, offset and length. It matches the 7.4 I2C read request but
    /// has no port field.
    /// </summary>
    public class ReadNvmIoctlInputData : IDriverApiData
    {
        public ReadNvmIoctlInputData() : base(1) { }

        public override bool _Serialize(DriverApiOutputStream outputStream)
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

        public byte[] m_routeString;
        public UInt32 m_offset;
        public UInt32 m_length;
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";
    }

    /// <summary>
    /// NVM read reply, laid out like I2cAccessIoctlReadOutputData: the data bytes, then the
    /// reserved trailer.
    /// </summary>
    public class ReadNvmIoctlOutputData : IDriverApiData
    {
        public ReadNvmIoctlOutputData() : base(1) { }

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

        public byte[] m_data;
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";
    }
}
