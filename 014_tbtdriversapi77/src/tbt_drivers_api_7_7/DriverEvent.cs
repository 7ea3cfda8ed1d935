/*
 * Decodes one driver event: a UInt32 event code and six reserved fields, followed by a payload
 * whose type depends on the code. _Deserialize clears all four payload references, reads the
 * header, and then creates and reads only the payload that the code selects. After a successful
 * read exactly one payload field is non-null. A header failure returns before any payload is read.
 */
namespace tbt_drivers_api_7_7
{
    using System;
    using tbt_drivers_api;

    public class DriverEvent : IDriverApiData
    {
        public enum Event
        {
            Unknown = 0,
            TopologyChanged = 1,
            DeviceConnected = 2,
            ApproveDeviceRequired = 3,
            DeviceDisconncted = 4,
            DeviceTunneled = 5,
            InterDomainConnected = 6,
            InterDomainDisconnected = 7,
            FirmwareUpdateComplete = 8,
            DeviceSecurityLevelMismatch = 9,
            DeviceSL2ChallengeFailed = 10
        }

        public Event m_event;
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        public String m_reservedStr1;
        public String m_reservedStr2;
        public TopologyInfo m_topologyInfo;
        public EndPointInfo m_endPointInfo;
        public InterDomainConnectionInfo m_interDomainConnectionInfo;
        public FirmwareUpdateCompleteInfo m_firmwareUpdateCompleteInfo;

        /// <summary>
        /// Passes data version 4 to the base.
        /// </summary>
        public DriverEvent() :
            base(4)
        {
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            // Cleared so that a reused instance never keeps the payload of an earlier event.
            m_topologyInfo = null;
            m_endPointInfo = null;
            m_interDomainConnectionInfo = null;
            m_firmwareUpdateCompleteInfo = null;

            UInt32 eventTmp = 0;
            bool result = inputStream.Read(ref eventTmp);

            // The cast accepts any number; values with no named member fall through to the default
            // case.
            m_event = (Event)eventTmp;
            result &= inputStream.Read(ref m_reserved1);
            result &= inputStream.Read(ref m_reserved2);
            result &= inputStream.Read(ref m_reserved3);
            result &= inputStream.Read(ref m_reserved4);
            result &= inputStream.Read(ref m_reservedStr1);
            result &= inputStream.Read(ref m_reservedStr2);

            // Without a complete header the event code cannot be relied on to choose a payload, so
            // reading stops here.
            if (false == result)
            {
                return false;
            }

            switch (m_event)
            {
                case Event.TopologyChanged:
                    {
                        m_topologyInfo = new TopologyInfo();
                        return m_topologyInfo.Deserialize(inputStream);
                    }

                // Six device-related codes share the EndPointInfo payload. For example, code 9,
                // DeviceSecurityLevelMismatch, fills m_endPointInfo.
                case Event.DeviceConnected:
                case Event.ApproveDeviceRequired:
                case Event.DeviceDisconncted:
                case Event.DeviceTunneled:
                case Event.DeviceSecurityLevelMismatch:
                case Event.DeviceSL2ChallengeFailed:
                    {
                        m_endPointInfo = new EndPointInfo();

                        return m_endPointInfo.Deserialize(inputStream);
                    }

                case Event.InterDomainConnected:
                case Event.InterDomainDisconnected:
                    {
                        m_interDomainConnectionInfo = new InterDomainConnectionInfo();

                        return m_interDomainConnectionInfo.Deserialize(inputStream);
                    }
                case Event.FirmwareUpdateComplete:
                    {
                        m_firmwareUpdateCompleteInfo = new FirmwareUpdateCompleteInfo();

                        return m_firmwareUpdateCompleteInfo.Deserialize(inputStream);
                    }

                // Unknown (0) and any unlisted code have no payload and return false, even though
                // the header fields are already filled.
                default:
                    {
                        return false;
                    }
            }
        }
    }
}
