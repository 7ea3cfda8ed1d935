/*
 * Adds two-stage end-point firmware update and reports it as supported. WriteEndPointFirmware
 * sends the image and AuthenticateEndPointFirmware requests authentication, each as its own IOCTL
 * keyed by route string. GetFirmwareUpdateStatus returns the state, bytes written and image length
 * for a route string. No order between these calls is enforced here.
 */
using System;
using TbtDeviceAdapter;
using tbt_drivers_api;
using AuthenticateEndPointFirmwareInput = tbt_drivers_api_7_16.AuthenticateEndPointFirmwareInput;
using FirmwareUpdateStatusOutput = tbt_drivers_api_7_16.FirmwareUpdateStatusOutput;
using FirmwareUpdateInfo = tbt_drivers_api_7_2.FirmwareUpdateInfo;
using FirmwareUpdateStatusInput = tbt_drivers_api_7_2.FirmwareUpdateStatusInput;

namespace ThunderboltUwdProxy
{
    class DriverApiProxy_7_16 : DriverApiProxy_7_15
    {
        public override bool IsTwoStageFirmwareUpdateSupported
        {
            get;
        } = true;

        public DriverApiProxy_7_16(IDeviceAdapter adapter) : base(adapter)
        { }

        public override bool AuthenticateEndPointFirmware(RouteString routeString)
        {
            AuthenticateEndPointFirmwareInput inputData = new AuthenticateEndPointFirmwareInput();
            inputData.m_routeString = routeString.Value;

            // The input size is the route string's Length plus 128 (32 × 4); the route string is
            // the only field sent.
            int inputDataSerializedSize = routeString.Value.Length + (sizeof(Int32) * 32);
            SerializableIoctl retriever = new SerializableIoctl(m_adapter, ApplicationIoctlDefs.IOCTL_AUTH_ENDPOINT_NVM, inputDataSerializedSize);

            return retriever.Run(inputData, 10);
        }

        public override bool WriteEndPointFirmware(RouteString routeString, Byte[] image)
        {
            FirmwareUpdateInfo inputData = new FirmwareUpdateInfo();
            inputData.m_routeString = routeString.Value;
            inputData.m_image = image;

            // The image length counts toward the buffer size. A route string of Length 8 with a
            // 4096-byte image gives 8 + 4096 + 128 = 4232. A null image throws here, before any
            // IOCTL is sent.
            int inputDataSerializedSize = routeString.Value.Length + image.Length + (sizeof(Int32) * 32);
            SerializableIoctl retriever = new SerializableIoctl(m_adapter, ApplicationIoctlDefs.IOCTL_WRITE_ENDPOINT_NVM, inputDataSerializedSize);

            return retriever.Run(inputData, 10);
        }

        public override FirmwareUpdateStatus GetFirmwareUpdateStatus(RouteString routeString)
        {
            DeserializableSerializableIoctl retriever = new DeserializableSerializableIoctl(m_adapter, ApplicationIoctlDefs.IOCTL_QUERY_UPDATE_FIRMWARE_STATUS, 256, 256);

            FirmwareUpdateStatusInput inputData = new FirmwareUpdateStatusInput();
            inputData.m_routeString = routeString.Value;

            IDriverApiData outputData = new FirmwareUpdateStatusOutput();

            if (!retriever.Retrieve(inputData, ref outputData, 10))
            {
                return null;
            }

            // Reached only when the query succeeds. The raw state is cast unchecked to
            // FirmwareUpdateState, and both counters are copied as they are.
            return new FirmwareUpdateStatus()
            {
                state = { Value = (FirmwareUpdateState)((FirmwareUpdateStatusOutput)outputData).m_state },
                bytesWritten = { Value = ((FirmwareUpdateStatusOutput)outputData).m_bytesWritten },
                imageLength = { Value = ((FirmwareUpdateStatusOutput)outputData).m_imageLength }
            };
        }
    }
}
