/*
 * Common base for device requests: it serializes a UInt32 request type and then the route string.
 * Subclasses set m_type and add their own fields after calling this serializer.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using tbt_drivers_api;

    public class DeviceApiData : IDriverApiData
    {
        public enum Type
        {
            PciDeviceConnectionConfig = 0,
            InterDomainConnectionControl
        }

        public Byte[] m_routeString;

        /// <summary>
        /// Protected so that only subclasses choose the request type; it is the first field
        /// written.
        /// </summary>
        protected Type m_type;

        public DeviceApiData(UInt32 version) :
            base(version)
        {
        }

        /// <summary>
        /// Reading is not supported for these requests, so this always reports failure.
        /// </summary>
        public override Boolean _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }

        public override Boolean _Serialize(DriverApiOutputStream outputStream)
        {
            return (outputStream.Write((UInt32)m_type) &
                    outputStream.WriteField(m_routeString));
        }

    }
}
