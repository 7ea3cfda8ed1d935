/*
 * Adds on-board retimer sideband register access to the 7.9 proxy and reports that capability as
 * supported. Each read or write goes out as one IOCTL through the shared device adapter. Both
 * methods fill a 7.10-format input struct from their arguments. The read deserializes a reply
 * struct and returns its data array, while the write only reports success.
 */
using System;
using TbtDeviceAdapter;
using tbt_drivers_api;
using ReadRetimerSidebandRegInputData = tbt_drivers_api_7_10.ReadRetimerSidebandRegInputData;
using ReadRetimerSidebandRegOutputData = tbt_drivers_api_7_10.ReadRetimerSidebandRegOutputData;
using WriteRetimerSidebandRegInputData = tbt_drivers_api_7_10.WriteRetimerSidebandRegInputData;

namespace ThunderboltUwdProxy
{
    class DriverApiProxy_7_10 : DriverApiProxy_7_9
    {
        public override bool IsOnBoardRetimerAccessSupported
        {
            get;
        } = true;

        public DriverApiProxy_7_10(IDeviceAdapter adapter) : base(adapter)
        { }

        /// <summary>
        /// Returns null, not an empty array, when the IOCTL fails, so callers must check for null
        /// before using the words read.
        /// </summary>
        public override uint[] ReadOnBoardRetimerSideBandReg(RouteString routeString, uint retimerSmBusAddr, uint regOffset, uint length)
        {
            DeserializableSerializableIoctl retriever = new DeserializableSerializableIoctl(m_adapter, ApplicationIoctlDefs.IOCTL_READ_RETIMER_SIDEBAND_REG, 256, 256);

            ReadRetimerSidebandRegInputData inputData = new ReadRetimerSidebandRegInputData();
            inputData.m_routeString = routeString.Value;
            inputData.m_regOffset = regOffset;
            inputData.m_length = length;
            inputData.m_retimerSmBusAddr = retimerSmBusAddr;

            IDriverApiData outputData = new ReadRetimerSidebandRegOutputData();

            if (!retriever.Retrieve(inputData, ref outputData, 10))
            {
                return null;
            }

            return ((ReadRetimerSidebandRegOutputData)outputData).m_data;
        }

        public override bool WriteOnBoardRetimerSideBandReg(RouteString routeString, uint retimerSmBusAddr, uint regOffset, uint[] wrData)
        {
            WriteRetimerSidebandRegInputData inputData = new WriteRetimerSidebandRegInputData();
            inputData.m_routeString = routeString.Value;
            inputData.m_regOffset = regOffset;
            inputData.m_retimerSmBusAddr = retimerSmBusAddr;
            inputData.m_data = wrData;

            // The input buffer size is the route string's Length, plus the number of elements in
            // wrData, plus a fixed 128 (32 × 4). For example, a Length of 8 with four words gives
            // 8 + 4 + 128 = 140.
            int inputDataSerializedSize = routeString.Value.Length + wrData.Length + (sizeof(Int32) * 32);
            SerializableIoctl retriever = new SerializableIoctl(m_adapter, ApplicationIoctlDefs.IOCTL_WRITE_RETIMER_SIDEBAND_REG, inputDataSerializedSize);

            return retriever.Run(inputData, 10);
        }
    }
}
