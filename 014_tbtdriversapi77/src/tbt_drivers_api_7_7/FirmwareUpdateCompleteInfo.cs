/*
 * Carries the outcome of a firmware update as reported by the driver. It is read in the order
 * route string, status, bytes written, image length and then reserved fields; serializing it
 * always fails.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using tbt_drivers_api;

    public class FirmwareUpdateCompleteInfo : IDriverApiData
    {
        /// <summary>
        /// m_status is read as a raw UInt32, so comparing it with these values needs a cast, and
        /// numbers with no named member remain possible.
        /// </summary>
        public enum Status
        {
            Successful = 0,
            ImagePrecheckFailed = 1,
            WriteToNvmFailed = 2,
            AuthenticationFailed = 3,
            PowerCycleFailed = 4
        }

        public Byte[] m_routeString;
        public UInt32 m_status;
        public UInt32 m_bytesWritten;
        public UInt32 m_imageLength;
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        public String m_reservedStr1;
        public String m_reservedStr2;


        public FirmwareUpdateCompleteInfo() : base(1)
        {
        }

        /// <summary>
        /// Only reading is supported for this record, so serializing always reports failure.
        /// </summary>
        public override Boolean _Serialize(DriverApiOutputStream outputStream)
        {
            return false;
        }

        public override Boolean _Deserialize(DriverApiInputStream inputStream)
        {
            // The & operator keeps every read running after a failure; the result is true only if
            // all ten reads succeed.
            return (
            inputStream.ReadByteVector(ref m_routeString) &
            inputStream.Read(ref m_status) &
            inputStream.Read(ref m_bytesWritten) &
            inputStream.Read(ref m_imageLength) &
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
