/*
 * Reads a full topology snapshot from the driver. The six reserved header fields come first,
 * followed by three lists in fixed order: host routers, endpoints and inter-domain connections.
 * Each list is a UInt64 count followed by that many records, each parsed by its own type's
 * Deserialize. Any failed read turns the result false, but reading still continues through all
 * three lists.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using System.Collections.Generic;
    using tbt_drivers_api;

    public class TopologyInfo : IDriverApiData
    {
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        public String m_reservedStr1;
        public String m_reservedStr2;
        public List<HostRouterInfo> m_hostRouters = new List<HostRouterInfo>();
        public List<EndPointInfo> m_endPoints = new List<EndPointInfo>();
        public List<InterDomainConnectionInfo> m_interDomainConnections = new List<InterDomainConnectionInfo>();


        /// <summary>
        /// Passes data version 3 to the base.
        /// </summary>
        public TopologyInfo() : base(3)
        {
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            // All three lists are emptied so that a reused instance replaces its earlier snapshot
            // instead of appending to it.
            m_hostRouters.Clear();
            m_endPoints.Clear();
            m_interDomainConnections.Clear();

            // Here the reserved fields come before the lists, the reverse of the order in
            // ApprovedConnectionsList.
            bool result = inputStream.Read(ref m_reserved1);
            result &= inputStream.Read(ref m_reserved2);
            result &= inputStream.Read(ref m_reserved3);
            result &= inputStream.Read(ref m_reserved4);
            result &= inputStream.Read(ref m_reservedStr1);
            result &= inputStream.Read(ref m_reservedStr2);

            UInt64 numOfHostRouters = 0;

            result &= inputStream.Read(ref numOfHostRouters);

            // Example: counts of 1, 2 and 0 read one HostRouterInfo, then two EndPointInfo
            // records, then no inter-domain entries, with each count read just before its records.
            for (UInt64 i = 0; i < numOfHostRouters; i++)
            {
                HostRouterInfo hostRouterInfo = new HostRouterInfo();

                // A record whose read fails is still added to its list, and the overall result
                // becomes false.
                result &= hostRouterInfo.Deserialize(inputStream);

                m_hostRouters.Add(hostRouterInfo);
            }

            UInt64 numOfEndpoints = 0;

            result &= inputStream.Read(ref numOfEndpoints);

            for (UInt64 i = 0; i < numOfEndpoints; i++)
            {
                EndPointInfo endPointInfo = new EndPointInfo();

                result &= endPointInfo.Deserialize(inputStream);

                m_endPoints.Add(endPointInfo);
            }

            UInt64 numOfInterDomainConnections = 0;

            result &= inputStream.Read(ref numOfInterDomainConnections);

            for (UInt64 i = 0; i < numOfInterDomainConnections; i++)
            {
                InterDomainConnectionInfo interDomainConnectionInfo = new InterDomainConnectionInfo();

                result &= interDomainConnectionInfo.Deserialize(inputStream);

                m_interDomainConnections.Add(interDomainConnectionInfo);
            }

            return result;

        }
    }
}
