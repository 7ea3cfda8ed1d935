/*
 * Asks for the firmware update status of the node identified by m_routeString, which is the only
 * field written; reading this record always fails.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using tbt_drivers_api;

    public class FirmwareUpdateStatusInput : IDriverApiData
    {
        public Byte[] m_routeString;

        public FirmwareUpdateStatusInput() :
            base(1)
        {
        }

        public override Boolean _Serialize(DriverApiOutputStream outputStream)
        {
            return (outputStream.WriteField(m_routeString)
                    );
        }
        public override Boolean _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }
    }
}
