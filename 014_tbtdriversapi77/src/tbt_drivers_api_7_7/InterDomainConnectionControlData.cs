/*
 * Request that disconnects or reconnects an inter-domain connection. It builds on DeviceApiData,
 * so it is written after the shared type tag and route string, and it is write-only.
 */
using System;
using tbt_drivers_api;
using tbt_drivers_api_7_6;

namespace tbt_drivers_api_7_7
{
    public class InterDomainConnectionControlData : DeviceApiData
    {
        /// <summary>
        /// Written as a uint: 0 means Disconnect and 1 means Reconnect.
        /// </summary>
        public enum ActionTypes
        {
            Disconnect = 0,
            Reconnect  = 1,
        };

        /// <summary>
        /// Passes 1 as version and sets the tag to InterDomainConnectionControl (1). The output
        /// therefore starts with tag 1 and the route string, followed by the action, four reserved
        /// uints and two reserved strings.
        /// </summary>
        public InterDomainConnectionControlData() : base(1)
        {
            m_type = Type.InterDomainConnectionControl;
        }

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            bool success = base._Serialize(outputStream);
            success &= outputStream.Write((uint)m_action);
            success &= outputStream.Write(m_reserved1);
            success &= outputStream.Write(m_reserved2);
            success &= outputStream.Write(m_reserved3);
            success &= outputStream.Write(m_reserved4);
            success &= outputStream.Write(m_reservedStr1);
            success &= outputStream.Write(m_reservedStr2);

            return success;
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }

        public ActionTypes m_action;
        public uint        m_reserved1;
        public uint        m_reserved2;
        public uint        m_reserved3;
        public uint        m_reserved4;
        public string      m_reservedStr1 = "Reserved";
        public string      m_reservedStr2 = "Reserved";
    };
}
