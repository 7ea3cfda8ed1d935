// Example: walks each Thunderbolt host controller through the driver proxies. The driver is not available
// here, so the controllers come from the in-memory stand-in (stubs/ThunderboltController).
// Usage: ThunderboltExample [API version, e.g. 7.16] [number of controllers]
using System;
using System.Globalization;
using System.Linq;
using TbtControllerStandIn;
using ThunderboltUwdProxy;

/// <summary>
/// Console walk over every proxy the factory returns: per controller it prints the API version,
/// host controller info and topology, approves the first device waiting for approval and, when that
/// worked, waits for one driver event.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        StandInSettings settings = new StandInSettings();
        if (args.Length > 0)
        {
            // The first argument must be exactly two unsigned integers joined by a dot: 7.16 gives
            // major 7 and minor 16, while 7, 7.16.1 or 7.x print the usage and exit with code 2.
            string[] version = args[0].Split('.');
            if (version.Length != 2 || !uint.TryParse(version[0], out uint major) || !uint.TryParse(version[1], out uint minor))
            {
                Console.Error.WriteLine("Usage: ThunderboltExample [API version major.minor] [controllers]");
                return 2;
            }
            settings.ApiMajor = major;
            settings.ApiMinor = minor;
        }
        if (args.Length > 1)
        {
            // Invariant culture, so the count parses the same under every system locale.
            settings.Controllers = int.Parse(args[1], CultureInfo.InvariantCulture);
        }

        // Counts every proxy, including those skipped for lack of a version, so the labels follow
        // the factory's order.
        int index = 0;
        foreach (ThunderboltDriverProxy proxy in ThunderboltDriverProxiesFactory.CreateProxies(new StandInAdaptersFactory(settings)))
        {
            Console.WriteLine($"== Controller {index++}");
            ApiVersion apiVersion = proxy.GetApiVersion();
            // GetApiVersion gives null when the version query fails; every other call for this
            // controller is then skipped.
            if (apiVersion == null)
            {
                Console.WriteLine("Driver API version not supported by the proxies");
                continue;
            }
            Console.WriteLine($"Driver API version: {apiVersion.major}.{apiVersion.minor}");

            HostControllerInfo info = proxy.GetHostControllerInfo();
            Console.WriteLine($"Host controller: {info.hostControllerName} (device 0x{info.hostControllerDeviceId.Value:X4}, BDF {info.busDeviceFunction}), " +
                $"driver {info.driverVersion}, firmware {info.firmwareVersion}, {info.numberOfPorts} ports, generation {info.thunderboltGeneration}");
            Console.WriteLine($"  security level {info.securityLevel}, RTD3 {info.RTD3State}, kernel DMA protection {info.kernelDmaProtectionEnabled}, enabled ports {info.enabledPorts}");

            Topology topology = proxy.GetTopology();
            foreach (HostRouterNode router in topology.hostRouters)
            {
                // The NVM version is asked for per route string, and Show prints unknown when the
                // proxy returns null.
                Console.WriteLine($"Host router at {router.routeString}: device {router.deviceId}, NVM {Show(proxy.GetRouterNvmVersion(router.routeString))}");
            }
            foreach (EndPointNode device in topology.endPoints)
            {
                Console.WriteLine($"Device at {device.routeString}: {device.vendorName} {device.modelName}, {device.state}, " +
                    $"unique ID {device.uniqueID}, NVM {Show(proxy.GetRouterNvmVersion(device.routeString))}, USB4 {device.isUsb4Device}");
            }
            foreach (InterDomainConnectionNode connection in topology.interDomainConnections)
            {
                Console.WriteLine($"Inter-domain connection at {connection.routeString}: {connection.remoteHostName}, {connection.state}");
            }

            uint queue = 0;
            // The queue is acquired before any approval is sent, and is released further down
            // whenever acquiring succeeded, whether or not an event was waited for.
            bool queueAcquired = proxy.AcquireEventsQueue(ref queue);
            // Only the first endpoint in WaitingForUserApproval is approved; with none, approved
            // stays false and no event is awaited.
            EndPointNode waiting = topology.endPoints.FirstOrDefault(d => d.state.Value == EndPointState.WaitingForUserApproval);
            bool approved = false;
            if (waiting != null)
            {
                approved = proxy.ConfigPciEndPointConnection(waiting.routeString, waiting.uniqueID, waiting.ConnectionID.Value, EndPointNodeApprovalTypes.ApprovedAlways);
                Console.WriteLine($"Approve {waiting.vendorName} {waiting.modelName}: {(approved ? "done" : "failed")}");
            }
            foreach (ApprovedConnectionData connection in proxy.GetApprovedConnections())
            {
                Console.WriteLine($"Approved: {connection.vendorName} {connection.modelName} ({connection.uniqueID}), pre-boot {connection.inPreBoot}");
            }

            // Waits for one event only when both the queue and the approval succeeded.
            if (queueAcquired && approved)
            {
                DriverEventData driverEvent = proxy.WaitAndRetrieveDriverEvent(queue);
                // A null event makes both driverEvent?.type and device null, so only the text
                // Event: is printed.
                EndPointNode device = driverEvent?.endPointInfo.Value;
                Console.WriteLine($"Event: {driverEvent?.type}" + (device != null ? $" {device.vendorName} {device.modelName} at {device.routeString}, {device.state}" : ""));
            }
            if (queueAcquired)
            {
                proxy.ReleaseEventsQueue(queue);
            }
        }
        // Exit code 0 also when controllers were skipped for lack of a version.
        return 0;
    }

    private static string Show(NvmVersion version)
    {
        // The minor is padded to two digits: major 20 and minor 5 print as 20.05.
        return version == null ? "unknown" : $"{version.major.Value}.{version.minor.Value:D2}";
    }
}
