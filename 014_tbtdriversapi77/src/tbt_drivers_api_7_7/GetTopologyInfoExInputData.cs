/*
 * Request for an extended topology query. It writes the base data, a flag asking for end-point NVM
 * versions, and the usual reserved block, and it cannot be read back.
 */
using tbt_drivers_api;

namespace tbt_drivers_api_7_7
{
    public class GetTopologyInfoExInputData : IDriverApiData
    {
        public GetTopologyInfoExInputData() : base(1)
        {

        }

        /// <summary>
        /// Base output comes first, then the flag as a bool, four reserved uints and two reserved
        /// strings. The flag defaults to false, so NVM versions are only requested when it is set.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            bool success = base._Serialize(outputStream);
            success     &= outputStream.Write(m_retrieveEndPointNvmVersion);
            success     &= outputStream.Write(m_reserved1);
            success     &= outputStream.Write(m_reserved2);
            success     &= outputStream.Write(m_reserved3);
            success     &= outputStream.Write(m_reserved4);
            success     &= outputStream.Write(m_reservedStr1);
            success     &= outputStream.Write(m_reservedStr2);

            return success;
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }

        public bool   m_retrieveEndPointNvmVersion = false;
        public uint   m_reserved1      = 0;
        public uint   m_reserved2      = 0;
        public uint   m_reserved3      = 0;
        public uint   m_reserved4      = 0;
        public string m_reservedStr1   = "Reserved";
        public string m_reservedStr2   = "Reserved";
    }
}
