/*
 * Builds a firmware update request for the node at m_routeString, including the image bytes and a
 * flag to skip prechecks. Only serializing is supported and reading always fails.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using tbt_drivers_api;

    public class FirmwareUpdateInfo : IDriverApiData
    {
        public Byte[] m_routeString;
        public Boolean m_skipPreChecks;
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        public Byte[] m_image;
        /// <summary>
        /// Unless changed, the text "Reserved" is sent in both reserved string fields.
        /// </summary>
        public String m_reservedStr1 = "Reserved";
        public String m_reservedStr2 = "Reserved";

        public FirmwareUpdateInfo() :
            base(2)
        {
        }

        public override Boolean _Serialize(DriverApiOutputStream outputStream)
        {
            // The image is written last, after the reserved strings. Moving it would change the
            // layout that the receiving side sees.
            return (outputStream.WriteField(m_routeString) &
                   outputStream.Write(m_skipPreChecks) &
                   outputStream.Write(m_reserved1) &
                   outputStream.Write(m_reserved2) &
                   outputStream.Write(m_reserved3) &
                   outputStream.Write(m_reserved4) &
                   outputStream.Write(m_reservedStr1) &
                   outputStream.Write(m_reservedStr2) &
                   outputStream.WriteField(m_image)
                   );
        }
        public override Boolean _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }
    }
}
