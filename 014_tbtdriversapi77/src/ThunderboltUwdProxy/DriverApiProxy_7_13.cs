/*
 * Adds DROM reads for USB4 devices and reports that capability as supported. ReadNvmDrom puts the
 * route string, offset and length into the input struct and runs one IOCTL. It returns the bytes
 * from the reply, or null if the IOCTL fails; offset and length are not bounds-checked here.
 */
using TbtDeviceAdapter;
using tbt_drivers_api;
using ReadNvmIoctlInputData = tbt_drivers_api_7_2.ReadNvmIoctlInputData;
using ReadNvmIoctlOutputData = tbt_drivers_api_7_2.ReadNvmIoctlOutputData;

namespace ThunderboltUwdProxy
{
    class DriverApiProxy_7_13 : DriverApiProxy_7_12
    {
        public override bool IsUsb4DevicesDromReadSupported
        {
            get;
        } = true;

        public DriverApiProxy_7_13(IDeviceAdapter adapter) : base(adapter)
        { }

        public override byte []ReadNvmDrom(RouteString routeString, uint offset, uint length)
        {
            DeserializableSerializableIoctl retriever = new DeserializableSerializableIoctl(m_adapter, ApplicationIoctlDefs.IOCTL_READ_NVM_DROM, 512, 1024);

            ReadNvmIoctlInputData inputData = new ReadNvmIoctlInputData();
            inputData.m_routeString = routeString.Value;
            inputData.m_length = length;
            inputData.m_offset = offset;

            IDriverApiData outputData = new ReadNvmIoctlOutputData();

            if (!retriever.Retrieve(inputData, ref outputData, 10))
            {
                return null;
            }

            return ((ReadNvmIoctlOutputData)outputData).m_data;
        }
    }
}
