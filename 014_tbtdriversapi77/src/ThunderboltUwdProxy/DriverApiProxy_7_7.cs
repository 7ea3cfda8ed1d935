/*
 * Adds InterDomainConnectionControl, which sends a route string and an action to the driver in one
 * serialized ioctl and returns whether that ioctl succeeded.
 */
using tbt_drivers_api;
using static tbt_drivers_api.tbt_drivers_api_7_0;
using static tbt_drivers_api.tbt_drivers_api_7_7;

namespace ThunderboltUwdProxy
{
    class DriverApiProxy_7_7 : DriverApiProxy_7_6
    {
        public DriverApiProxy_7_7(TbtDeviceAdapter.IDeviceAdapter adapter) : base(adapter)
        {
        }

        public override bool InterDomainConnectionControl(RouteString routeString, InterDomainConnectionControlActionTypes action)
        {
            tbt_drivers_api_7_7.InterDomainConnectionControlData inputData = new tbt_drivers_api_7_7.InterDomainConnectionControlData();
            inputData.m_routeString = routeString.Value;
            // The proxy's action enum is converted to the driver's ActionTypes by numeric value,
            // so the two enums must keep matching numbers.
            inputData.m_action = (tbt_drivers_api_7_7.InterDomainConnectionControlData.ActionTypes)action;

            SerializableIoctl ioctl_interDomainConnectionControl = new SerializableIoctl(m_adapter, ApplicationIoctlDefs.IOCTL_INTER_DOMAIN_CONNECTION_CONTROL, 128);
            return ioctl_interDomainConnectionControl.Run(inputData);
        }
    }
}
