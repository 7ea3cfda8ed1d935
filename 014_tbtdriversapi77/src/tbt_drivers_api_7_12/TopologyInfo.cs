/*
 * Holds a full topology snapshot: a reserved header followed by three lists, one each of host
 * routers, endpoints and inter-domain connections. Each list is sent as a UInt64 count followed by
 * that many records. Deserialization rebuilds all three lists from scratch each time it runs.
 */
using System;
using System.Collections.Generic;

namespace tbt_drivers_api_7_12
{
    public class TopologyInfo : tbt_drivers_api.IDriverApiData
    {
        public uint m_reserved1;
        public uint m_reserved2;
        public uint m_reserved3;
        public uint m_reserved4;
        public String m_reservedStr1;
        public String m_reservedStr2;

        /// <summary>
        /// The lists are created here and only cleared, never replaced, so references to them held
        /// elsewhere stay valid across calls.
        /// </summary>
        public List<tbt_drivers_api_7_7.HostRouterInfo> m_hostRouters = new List<tbt_drivers_api_7_7.HostRouterInfo>();
        public List<EndPointInfo> m_endPoints = new List<EndPointInfo>();
        public List<tbt_drivers_api_7_7.InterDomainConnectionInfo> m_interDomainConnections = new List<tbt_drivers_api_7_7.InterDomainConnectionInfo>();


        public TopologyInfo() : base(3)
        {
        }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            // Clearing first keeps a reused object from appending to the lists of an earlier
            // snapshot.
            m_hostRouters.Clear();
            m_endPoints.Clear();
            m_interDomainConnections.Clear();

            bool ret = inputStream.Read(ref m_reserved1);
            ret &= inputStream.Read(ref m_reserved2);
            ret &= inputStream.Read(ref m_reserved3);
            ret &= inputStream.Read(ref m_reserved4);
            ret &= inputStream.Read(ref m_reservedStr1);
            ret &= inputStream.Read(ref m_reservedStr2);

            // Each count is read as a 64-bit value right before its records. For example, a count
            // of 2 means exactly two HostRouterInfo records follow.
            UInt64 hostRouterInfoCount = 0;
            ret &= inputStream.Read(ref hostRouterInfoCount);

            for (UInt64 i = 0; i < hostRouterInfoCount; ++i)
            {
                tbt_drivers_api_7_7.HostRouterInfo hostRouterInfo = new tbt_drivers_api_7_7.HostRouterInfo();
                // A record is added to its list even when its own deserialization fails. The
                // failure shows up only in the final return value, and the loop keeps reading the
                // records after it.
                ret &= hostRouterInfo.Deserialize(inputStream);
                m_hostRouters.Add(hostRouterInfo);
            }

            UInt64 endPointInfoCount = 0;
            ret &= inputStream.Read(ref endPointInfoCount);

            for (UInt64 i = 0; i < endPointInfoCount; ++i)
            {
                EndPointInfo endpointInfo = new EndPointInfo();
                ret &= endpointInfo.Deserialize(inputStream);
                m_endPoints.Add(endpointInfo);
            }

            UInt64 interDomainConnectionInfoCount = 0;
            ret &= inputStream.Read(ref interDomainConnectionInfoCount);

            for (UInt64 i = 0; i < interDomainConnectionInfoCount; ++i)
            {
                tbt_drivers_api_7_7.InterDomainConnectionInfo interDomainConnectionInfo = new tbt_drivers_api_7_7.InterDomainConnectionInfo();
                ret &= interDomainConnectionInfo.Deserialize(inputStream);
                m_interDomainConnections.Add(interDomainConnectionInfo);
            }

            // True only if the header, all three counts and every record deserialized.
            return ret;
        }
    }
}
