/*
 * Creates one ThunderboltDriverProxy for each device adapter the given factory reports, keeping
 * the factory's order. If the factory reports no adapters, the result is an empty list.
 */
using System.Collections.Generic;
using TbtDeviceAdapter;

namespace ThunderboltUwdProxy
{
    public static class ThunderboltDriverProxiesFactory
    {
        public static List<ThunderboltDriverProxy> CreateProxies(IDeviceAdaptersFactory deviceAdaptersFactory)
        {
            List<ThunderboltDriverProxy> driverProxies = new List<ThunderboltDriverProxy>();

            foreach (IDeviceAdapter adapter in deviceAdaptersFactory.GetDeviceAdapters())
            {
                driverProxies.Add(new ThunderboltDriverProxy(adapter));
            }

            return driverProxies;
        }
    }
}
