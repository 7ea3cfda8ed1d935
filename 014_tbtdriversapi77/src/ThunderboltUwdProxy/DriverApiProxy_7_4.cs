/*
 * Adds multi-application event support over three ioctls that share one registration id.
 * ConnectMultiApplicationEvent registers with the driver and returns the id.
 * WaitForMultiApplicationEvent passes that id to fetch one event and turns the raw reply into a
 * DriverMultiApplicationEventData. DisconnectMultiApplicationEvent hands the id back to end the
 * registration. The calls therefore go connect, then wait with the returned id as often as needed,
 * then disconnect with the same id.
 */
using System;
using tbt_drivers_api;
using static tbt_drivers_api.tbt_drivers_api_7_0;

namespace ThunderboltUwdProxy
{
    class DriverApiProxy_7_4 : DriverApiProxy_7_3
    {
        public DriverApiProxy_7_4(TbtDeviceAdapter.IDeviceAdapter adapter) : base(adapter)
        {
        }

        /// <summary>
        /// Success needs the ioctl read to return 0 and the driver's own output.status to be 0.
        /// Only then is uniqueId overwritten; otherwise it keeps the caller's value and false is
        /// returned.
        /// </summary>
        public override bool ConnectMultiApplicationEvent(ref UInt64 uniqueId)
        {
            ReadIoctl<tbt_drivers_api_7_2.ConnectDriverToApplicationEventOutput> ioctl_connectEvent = new ReadIoctl<tbt_drivers_api_7_2.ConnectDriverToApplicationEventOutput>(
                    m_adapter, ApplicationIoctlDefs.IOCTL_APPLICATION_CONNECT);
            tbt_drivers_api_7_2.ConnectDriverToApplicationEventOutput output = new tbt_drivers_api_7_2.ConnectDriverToApplicationEventOutput();

            if (ioctl_connectEvent.Read(ref output) != 0)
            {
                return false;
            }

            if (output.status != 0)
            {
                return false;
            }

            uniqueId = output.uniqueId;

            return true;
        }

        /// <summary>
        /// The write result is discarded, so a failed disconnect is not reported to the caller.
        /// </summary>
        public override void DisconnectMultiApplicationEvent(UInt64 uniqueId)
        {
            WriteIoctl<tbt_drivers_api_7_2.DisconnectDriverToApplicationEventInput> ioctl_disconnectEvent = new WriteIoctl<tbt_drivers_api_7_2.DisconnectDriverToApplicationEventInput>(
                m_adapter, ApplicationIoctlDefs.IOCTL_APPLICATION_DISCONNECT);
            tbt_drivers_api_7_2.DisconnectDriverToApplicationEventInput input = new tbt_drivers_api_7_2.DisconnectDriverToApplicationEventInput()
            { 
                uniqueId = uniqueId 
            };

            // No matter error occurs or not, we don't need recheck
            ioctl_disconnectEvent.Write(input);
        }

        /// <summary>
        /// Returns null if the event ioctl fails. Otherwise it returns an event object whose
        /// payload field depends on the kind of event.
        /// </summary>
        public override DriverMultiApplicationEventData WaitForMultiApplicationEvent(UInt64 uniqueId)
        {
            WriteReadIoctl<tbt_drivers_api_7_2.DriverToApplicationEventInput, tbt_drivers_api_7_2.DriverToApplicationEventOutput> ioctl_event = new WriteReadIoctl<tbt_drivers_api_7_2.DriverToApplicationEventInput,
                tbt_drivers_api_7_2.DriverToApplicationEventOutput>(m_adapter, ApplicationIoctlDefs.IOCTL_APPLICATION_GET_EVENT);
            tbt_drivers_api_7_2.DriverToApplicationEventInput input = new tbt_drivers_api_7_2.DriverToApplicationEventInput();
            tbt_drivers_api_7_2.DriverToApplicationEventOutput output = new tbt_drivers_api_7_2.DriverToApplicationEventOutput();

            input.uniqueId = uniqueId;

            if (ioctl_event.Run(input, ref output) != 0)
            {
                return null;
            }

            DriverMultiApplicationEventData driverEventData = new DriverMultiApplicationEventData();

            // The driver's event number is one lower than the matching
            // DriverMultiApplicationEventId, so 1 is added; a raw eventId of 0 becomes enum value
            // 1.
            driverEventData.eventId = (DriverMultiApplicationEventId)(int)(output.eventId + 1);

            switch (driverEventData.eventId)
            {
                case DriverMultiApplicationEventId.DeviceConnected:
                case DriverMultiApplicationEventId.ApproveDeviceRequired:
                case DriverMultiApplicationEventId.DeviceDisconncted:
                case DriverMultiApplicationEventId.DeviceTunneled:
                case DriverMultiApplicationEventId.DeviceSecurityLevelMismatch:
                case DriverMultiApplicationEventId.DeviceSL2ChallengeFailed:
                    // Endpoint events carry a device unique id. Exactly output.dataLength bytes
                    // are copied from output.data into a new array, so a dataLength of 16 gives a
                    // 16-byte id.
                    driverEventData.endPointInfo = new DriverMultiApplicationEndPointEventData();
                    driverEventData.endPointInfo.uniqueId.Value = new byte[output.dataLength];
                    Array.Copy(output.data, driverEventData.endPointInfo.uniqueId.Value, (long)output.dataLength);
                    break;
                case DriverMultiApplicationEventId.InterDomainConnected:
                case DriverMultiApplicationEventId.InterDomainDisconnected:
                    // Inter-domain events use the same payload bytes but store them as
                    // localUniqueId, leaving endPointInfo null.
                    driverEventData.interDomainInfo = new DriverMultiApplicationInterDomainEventData();
                    driverEventData.interDomainInfo.localUniqueId.Value = new byte[output.dataLength];
                    Array.Copy(output.data, driverEventData.interDomainInfo.localUniqueId.Value, (long)output.dataLength);
                    break;
                // DriverAboutToRemove and any unlisted id carry no payload, so only eventId is set
                // and both info fields stay null.
                case DriverMultiApplicationEventId.DriverAboutToRemove:
                    break;
                default:
                    break;
            }

            return driverEventData;
        }

    }
}
