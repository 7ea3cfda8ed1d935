/*
 * Describes a connection to another host domain, read after the route string and node type that
 * TopologyNodeInfo handles. Four byte vectors follow in a fixed order. The unique IDs come remote
 * first and then local, while the route strings come local first and then remote, so swapping
 * either pair silently exchanges the values.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using tbt_drivers_api;

    public class InterDomainConnectionInfo : TopologyNodeInfo
    {
        /// <summary>
        /// m_state is read as a raw UInt32, so comparing it with these values needs a cast, and
        /// numbers with no named member remain possible.
        /// </summary>
        public enum State
        {
            Idle = 0,
            InHandshake = 1,
            LoggedOut = 2,
            Authenticating = 3,
            Connected = 4,
            Error = 5
        }

        public Boolean m_approveRequired;
        public Boolean m_LinkAggregated;
        public Boolean m_LaneSpeed20G;
        public Byte[] m_RemoteHostRouterUniqueID;
        public Byte[] m_LocalHostRouterUniqueID;
        public Byte[] m_LocalRouteString;
        public Byte[] m_RemoteRouteString;
        public UInt32 m_state;
        public String m_remoteHostName;
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        public String m_reservedStr1;
        public String m_reservedStr2;

        /// <summary>
        /// Passes data version 4 up through TopologyNodeInfo to the base.
        /// </summary>
        public InterDomainConnectionInfo() : base(4)
        {
        }

        public override Boolean _Deserialize(DriverApiInputStream inputStream)
        {
            // The base fields are read first. The & operator then runs every remaining read after
            // a failure and gives true only if all succeed.
            return (base._Deserialize(inputStream) &
                    inputStream.Read(ref m_approveRequired) &
                    inputStream.Read(ref m_LinkAggregated) &
                    inputStream.Read(ref m_LaneSpeed20G) &
                    inputStream.ReadByteVector(ref m_RemoteHostRouterUniqueID) &
                    inputStream.ReadByteVector(ref m_LocalHostRouterUniqueID) &
                    inputStream.ReadByteVector(ref m_LocalRouteString) &
                    inputStream.ReadByteVector(ref m_RemoteRouteString) &
                    inputStream.Read(ref m_state) &
                    inputStream.Read(ref m_remoteHostName) &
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
