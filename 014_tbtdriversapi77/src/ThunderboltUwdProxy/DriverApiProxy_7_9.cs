/*
 * Replaces WaitForMultiApplicationEvent for the 7_9 driver, whose event numbers match
 * DriverMultiApplicationEventId directly. The reply's eventId is therefore used without the +1
 * shift that the 7_4 override applies. Connect and disconnect are inherited, and the uniqueId from
 * ConnectMultiApplicationEvent still identifies the caller here.
 */
using System;
using tbt_drivers_api;
using static tbt_drivers_api.tbt_drivers_api_7_0;

namespace ThunderboltUwdProxy
{
    class DriverApiProxy_7_9 : DriverApiProxy_7_8
    {
        public DriverApiProxy_7_9(TbtDeviceAdapter.IDeviceAdapter adapter) : base(adapter)
        {
        }

        /// <summary>
        /// Runs one IOCTL_APPLICATION_GET_EVENT request for the given registration id and returns
        /// null if the ioctl fails.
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

            // The event number is taken as is, so a raw eventId of 3 becomes enum value 3.
            driverEventData.eventId = (DriverMultiApplicationEventId)(int)output.eventId;

            switch (driverEventData.eventId)
            {
                case DriverMultiApplicationEventId.DeviceConnected:
                case DriverMultiApplicationEventId.ApproveDeviceRequired:
                case DriverMultiApplicationEventId.DeviceDisconncted:
                case DriverMultiApplicationEventId.DeviceTunneled:
                case DriverMultiApplicationEventId.DeviceSecurityLevelMismatch:
                case DriverMultiApplicationEventId.DeviceSL2ChallengeFailed:
                    // For endpoint events, exactly output.dataLength bytes of output.data become
                    // the device's unique id. With a dataLength of 0 the id is an empty array.
                    driverEventData.endPointInfo = new DriverMultiApplicationEndPointEventData();
                    driverEventData.endPointInfo.uniqueId.Value = new byte[output.dataLength];
                    Array.Copy(output.data, driverEventData.endPointInfo.uniqueId.Value, (long)output.dataLength);
                    break;
                case DriverMultiApplicationEventId.InterDomainConnected:
                case DriverMultiApplicationEventId.InterDomainDisconnected:
                    // Inter-domain events store the same bytes as localUniqueId, so endPointInfo
                    // stays null.
                    driverEventData.interDomainInfo = new DriverMultiApplicationInterDomainEventData();
                    driverEventData.interDomainInfo.localUniqueId.Value = new byte[output.dataLength];
                    Array.Copy(output.data, driverEventData.interDomainInfo.localUniqueId.Value, (long)output.dataLength);
                    break;
                // InvalidEvent, DriverAboutToRemove and unknown ids carry no payload, so the
                // returned object has only eventId set.
                case DriverMultiApplicationEventId.InvalidEvent:
                    break;
                case DriverMultiApplicationEventId.DriverAboutToRemove:
                    break;
                default:
                    break;
            }

            return driverEventData;
        }
    }
}
