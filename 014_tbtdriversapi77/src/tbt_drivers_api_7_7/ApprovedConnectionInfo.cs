/*
 * Holds one approved connection entry as read from the driver, with _Deserialize filling the
 * fields in the order they appear in the input stream.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using tbt_drivers_api;

    public class ApprovedConnectionInfo : IDriverApiData
    {
        public Byte[] m_uniqueID;
        public String m_modelName;
        public String m_vendorName;
        public Boolean m_inPreBoot;
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        public String m_reservedStr1;
        public String m_reservedStr2;

        /// <summary>
        /// Passes data version 2 to the base.
        /// </summary>
        public ApprovedConnectionInfo() :
            base(2)
        {
        }

        public override Boolean _Deserialize(DriverApiInputStream inputStream)
        {
            // With & each read is attempted even after an earlier one fails, so the later fields
            // are still read and the method returns false.
            return (inputStream.ReadByteVector(ref m_uniqueID) &
                    inputStream.Read(ref m_modelName) &
                    inputStream.Read(ref m_vendorName) &
                    inputStream.Read(ref m_inPreBoot) &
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
