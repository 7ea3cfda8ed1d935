/*
 * Base for topology nodes that reads the route string and then the node type. Subclasses call it
 * first so that these shared fields come before their own.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using tbt_drivers_api;

    public class TopologyNodeInfo : IDriverApiData
    {
        public UInt32 m_nodeType;
        public Byte[] m_routeString;

        /// <summary>
        /// Forwards the subclass's data version to the base.
        /// </summary>
        public TopologyNodeInfo(UInt32 dataVersion) :
            base(dataVersion)
        {
        }


        public override Boolean _Deserialize(DriverApiInputStream inputStream)
        {
            return (inputStream.ReadByteVector(ref m_routeString) &
                    inputStream.Read(ref m_nodeType));
        }

    }
}
