/*
 * Reads the firmware update status reply: route string, state, bytes written and image length,
 * with no reserved fields. Serializing it always fails.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using tbt_drivers_api;

    public class FirmwareUpdateStatusOutput : IDriverApiData
    {
        /// <summary>
        /// m_state is read as a raw UInt32, so comparing it with these values needs a cast.
        /// </summary>
        public enum State
        {
            Idle = 0,
            WritingToNvm = 1,
            Authenticating = 2,
            PowerCycling = 3,
            Error = 4,
            AuthenticationError = 5
        }

        public Byte[] m_routeString;
        public UInt32 m_state;
        public UInt32 m_bytesWritten;
        public UInt32 m_imageLength;

        public FirmwareUpdateStatusOutput() :
            base(2)
        {
        }

        public override Boolean _Deserialize(DriverApiInputStream inputStream)
        {
            // The & operator runs all four reads even after a failure and gives true only if each
            // succeeds.
            return (
                inputStream.ReadByteVector(ref m_routeString) &
                inputStream.Read(ref m_state) &
                inputStream.Read(ref m_bytesWritten) &
                inputStream.Read(ref m_imageLength)
                );
        }

        public override Boolean _Serialize(DriverApiOutputStream outputStream)
        {
            return false;
        }
    }
}
