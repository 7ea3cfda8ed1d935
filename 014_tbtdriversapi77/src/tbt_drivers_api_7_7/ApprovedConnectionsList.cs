/*
 * Reads the driver's list of approved connections: a UInt64 count, that many
 * ApprovedConnectionInfo records, each read by its own Deserialize, and then six reserved fields.
 * Every read is attempted and any failure only turns the result false.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using System.Collections.Generic;
    using tbt_drivers_api;

    public class ApprovedConnectionsList : IDriverApiData
    {
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        public String m_reservedStr1;
        public String m_reservedStr2;
        public List<ApprovedConnectionInfo> m_approvedConnections = new List<ApprovedConnectionInfo>();

        public ApprovedConnectionsList() :
            base(1)
        {
        }

        public override Boolean _Deserialize(DriverApiInputStream inputStream)
        {
            Boolean result = true;

            // Emptied first so a reused instance replaces its previous list instead of appending
            // to it.
            m_approvedConnections.Clear();

            UInt64 numOfApprovedConnections = 0;

            result &= inputStream.Read(ref numOfApprovedConnections);

            // Example: a count of 2 reads two records and then the reserved fields. A record whose
            // read fails is still added, but result becomes false.
            for (UInt64 i = 0; i < numOfApprovedConnections; i++)
            {
                ApprovedConnectionInfo approvedConnectionInfo = new ApprovedConnectionInfo();

                result &= approvedConnectionInfo.Deserialize(inputStream);

                m_approvedConnections.Add(approvedConnectionInfo);
            }

            // Here the reserved fields follow the list, so they are reached only after every
            // record has been read.
            result &= inputStream.Read(ref m_reserved1);
            result &= inputStream.Read(ref m_reserved2);
            result &= inputStream.Read(ref m_reserved3);
            result &= inputStream.Read(ref m_reserved4);
            result &= inputStream.Read(ref m_reservedStr1);
            result &= inputStream.Read(ref m_reservedStr2);

            return result;
        }
    }
}
