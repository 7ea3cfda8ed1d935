/*
 * Holds the bytes returned by an I2C read as a byte vector, followed by reserved fields. The
 * serialize and deserialize orders match, so the record can be written and read back unchanged.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using tbt_drivers_api;

    public class I2cAccessIoctlReadOutputData : IDriverApiData
    {
        public Byte[] m_data;
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        /// <summary>
        /// These default to "Reserved" for writing and are overwritten by a read.
        /// </summary>
        public String m_reservedStr1 = "Reserved";
        public String m_reservedStr2 = "Reserved";

        public I2cAccessIoctlReadOutputData() :
            base(1)
        {
        }

        public override Boolean _Serialize(DriverApiOutputStream outputStream)
        {
            // The data bytes go first, then the four UInt32 and two string reserved fields; &
            // keeps all writes running after a failure.
            return (
                outputStream.WriteField(m_data) &
                outputStream.Write(m_reserved1) &
                outputStream.Write(m_reserved2) &
                outputStream.Write(m_reserved3) &
                outputStream.Write(m_reserved4) &
                outputStream.Write(m_reservedStr1) &
                outputStream.Write(m_reservedStr2)
                );
        }

        public override Boolean _Deserialize(DriverApiInputStream inputStream)
        {
            // Reads in the same order that _Serialize writes and returns true only if all seven
            // reads succeed.
            return (
                inputStream.ReadByteVector(ref m_data) &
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
