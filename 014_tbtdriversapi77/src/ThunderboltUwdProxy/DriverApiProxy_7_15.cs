/*
 * Adds a request that toggles hot-plug detect for one retimer, addressed by route string and SMBus
 * address. It is sent as a single IOCTL, and the boolean result is returned unchanged.
 */
using System;
using TbtDeviceAdapter;
using tbt_drivers_api;
using ToggleHpdForRetimerInputData = tbt_drivers_api_7_15.ToggleHpdForRetimerInputData;

namespace ThunderboltUwdProxy
{
    class DriverApiProxy_7_15 : DriverApiProxy_7_14
    {
        public DriverApiProxy_7_15(IDeviceAdapter adapter) : base(adapter)
        { }

        public override bool ToggleHpdForRetimer(RouteString routeString, uint retimerSmBusAddr)
        {
            ToggleHpdForRetimerInputData inputData = new ToggleHpdForRetimerInputData();
            inputData.m_routeString = routeString.Value;
            inputData.m_retimerSmBusAddr = retimerSmBusAddr;

            // The input size is the route string's Length plus a fixed 128 (32 × 4), so a Length
            // of 8 gives 136.
            int inputDataSerializedSize = routeString.Value.Length + (sizeof(Int32) * 32);
            SerializableIoctl retriever = new SerializableIoctl(m_adapter, ApplicationIoctlDefs.IOCTL_TOGGLE_HPD_FOR_RETIMER, inputDataSerializedSize);

            return retriever.Run(inputData, 10);
        }
    }
}
