/*
 * Adds GetRouterNvmVersion, which queries the NVM version of the router at a given route string
 * through a request-and-reply ioctl. It returns the result as an NvmVersion, or null when the call
 * fails.
 */
using tbt_drivers_api;
using static tbt_drivers_api.tbt_drivers_api_7_0;
using static tbt_drivers_api.tbt_drivers_api_7_6;

namespace ThunderboltUwdProxy
{
    class DriverApiProxy_7_6 : DriverApiProxy_7_5
    {
        public DriverApiProxy_7_6(TbtDeviceAdapter.IDeviceAdapter adapter) : base(adapter)
        {
        }

        public override NvmVersion GetRouterNvmVersion(RouteString routeString)
        {
            tbt_drivers_api_7_6.GetRouterNvmVersionInput input = new tbt_drivers_api_7_6.GetRouterNvmVersionInput();
            input.m_routeString = routeString.Value;

            IDriverApiData driverApiData = new tbt_drivers_api_7_6.GetRouterNvmVersionOutput();

            DeserializableSerializableIoctl ioctl_getNvmVersion = new DeserializableSerializableIoctl(m_adapter, ApplicationIoctlDefs.IOCTL_GET_ROUTER_NVM_VERSION,
                                                    8162, 1024);

            if (!ioctl_getNvmVersion.Retrieve(input, ref driverApiData))
            {
                return null;
            }

            // Major and minor are formatted as hex digits and then parsed as decimal, so the hex
            // digits are read as a decimal number. A raw major of 0x20 becomes 20, and a minor of
            // 0x05 becomes 5.
            string Major = (driverApiData as tbt_drivers_api_7_6.GetRouterNvmVersionOutput).m_major.ToString("X");
            string Minor = (driverApiData as tbt_drivers_api_7_6.GetRouterNvmVersionOutput).m_minor.ToString("X");

            NvmVersion routerNvmVersion = new NvmVersion();
            routerNvmVersion.major.Value = (uint)int.Parse(Major);
            routerNvmVersion.minor.Value = (uint)int.Parse(Minor);

            return routerNvmVersion;
        }
    }
}
