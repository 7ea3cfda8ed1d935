/*
 * Decodes one driver notification. A fixed header holds the event code and a reserved block, and
 * an optional payload follows whose type depends on the code. After the header is read, the event
 * code alone decides which of the four payload fields is created and filled. The other payload
 * fields are left null.
 */
using System;

namespace tbt_drivers_api_7_12
{
    public class DriverEvent : tbt_drivers_api.IDriverApiData
    {
        /// <summary>
        /// The values are implicit and count up from Unknown = 0, so TopologyChanged is 1,
        /// DeviceConnected is 2 and DriverAboutToRemove is 11. Inserting or reordering a member
        /// changes how raw codes map to events.
        /// </summary>
        public enum Event
        {
            Unknown = 0,
            TopologyChanged,
            DeviceConnected,
            ApproveDeviceRequired,
            DeviceDisconncted,
            DeviceTunneled,
            InterDomainConnected,
            InterDomainDisconnected,
            FirmwareUpdateComplete,
            DeviceSecurityLevelMismatch,
            DeviceSL2ChallengeFailed,
            DriverAboutToRemove,
        }

        public Event m_event;
        public uint m_reserved1;
        public uint m_reserved2;
        public uint m_reserved3;
        public uint m_reserved4;
        public String m_reservedStr1;
        public String m_reservedStr2;

        /// <summary>
        /// At most one of these four payload references is non-null after _Deserialize, and which
        /// one depends on m_event.
        /// </summary>
        public TopologyInfo m_topologyInfo;                                                         // Event contains a topology change     - Topology change event
        public EndPointInfo m_endPointInfo;                                                         // Event contains an endpoint           - Device connected event / Approve Device event / Device disconnected event
        public tbt_drivers_api_7_7.InterDomainConnectionInfo m_interDomainConnectionInfo;                  // Event contains a inter-domain event  - Inter domain\device disconnected event
        public tbt_drivers_api_7_7.FirmwareUpdateCompleteInfo m_firmwareUpdateCompleteInfo;                // Event contains a firmware update complete event


        public DriverEvent() : base(4)
        {
        }

        /// <summary>
        /// Returns true only when the header and the payload chosen by the event code both
        /// deserialize.
        /// </summary>
        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            // Clears any payload left over from an earlier call, so an object that is reused never
            // shows the payload of a previous event.
            m_topologyInfo = null;
            m_endPointInfo = null;
            m_interDomainConnectionInfo = null;
            m_firmwareUpdateCompleteInfo = null;

            UInt32 uevent = 0;
            bool ret = inputStream.Read(ref uevent);
            // The raw code is cast straight to the enum without a range check. For example, a code
            // of 2 becomes DeviceConnected, and 12 becomes an Event value with no name.
            m_event = (Event)(int)uevent;
            ret &= inputStream.Read(ref m_reserved1);
            ret &= inputStream.Read(ref m_reserved2);
            ret &= inputStream.Read(ref m_reserved3);
            ret &= inputStream.Read(ref m_reserved4);
            ret &= inputStream.Read(ref m_reservedStr1);
            ret &= inputStream.Read(ref m_reservedStr2);
            // Stops before the payload if any header field failed. m_event has already been set
            // from the first read at this point.
            if (ret == false)
            {
                return false;
            }
            // Only codes that have a case below are accepted. Unknown (0) and any code with no
            // case fall through to return false.
            switch (m_event)
            {
                case Event.TopologyChanged:
                    m_topologyInfo = new TopologyInfo();
                    return m_topologyInfo.Deserialize(inputStream);
                // Six device-related events share a single EndPointInfo payload.
                case Event.DeviceConnected:
                case Event.ApproveDeviceRequired:
                case Event.DeviceDisconncted:
                case Event.DeviceTunneled:
                case Event.DeviceSecurityLevelMismatch:
                case Event.DeviceSL2ChallengeFailed:
                    m_endPointInfo = new EndPointInfo();
                    return m_endPointInfo.Deserialize(inputStream);
                case Event.InterDomainConnected:
                case Event.InterDomainDisconnected:
                    m_interDomainConnectionInfo = new tbt_drivers_api_7_7.InterDomainConnectionInfo();
                    return m_interDomainConnectionInfo.Deserialize(inputStream);
                case Event.FirmwareUpdateComplete:
                    m_firmwareUpdateCompleteInfo = new tbt_drivers_api_7_7.FirmwareUpdateCompleteInfo();
                    return m_firmwareUpdateCompleteInfo.Deserialize(inputStream);
                // This event carries no payload, so it succeeds without reading any further bytes.
                case Event.DriverAboutToRemove:
                    return true; //Info notification doesn't contain any additional data
            }
            return false;

        }
    }
}
