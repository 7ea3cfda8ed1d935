/*
 * Drives each call of the driver proxy against the controller that StandInAdaptersFactory builds
 * at a chosen driver API version. Open makes a factory for that version, keeps its first
 * controller for device-side actions, and returns the only proxy the proxies factory creates.
 * Tests check which versioned inner proxy is chosen, and that calls a version lacks return null or
 * false. They also check that changes made by one call, such as approvals, firmware writes or
 * power resources, show up in later calls. Dispatcher tests run ThreadProc on a pool thread and
 * wait for an open event queue before raising events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TbtControllerStandIn;
using TbtDeviceAdapter;
using Xunit;

namespace ThunderboltUwdProxy.Tests
{
    // Each job of the driver API runs through ThunderboltDriverProxy against the stand-in controller
    // (host router 0 with a tunneled, approved dock at 0.1, a storage device waiting for approval at 0.1.3,
    // an inter-domain connection at 0.2 and a retimer at SMBus address 0x40).
    public class ProxyJobsTests
    {
        private static readonly RouteString Host = Route(0);
        private static readonly RouteString Dock = Route(0, 1);
        private static readonly RouteString Storage = Route(0, 1, 3);

        /// <summary>
        /// Derives from the proxy only to read which inner proxy GetProxy chose, by its type name.
        /// PickedProxy is null when GetProxy returns null.
        /// </summary>
        private class ProbeProxy : ThunderboltDriverProxy
        {
            public ProbeProxy(IDeviceAdapter adapter) : base(adapter) { }

            public string PickedProxy => GetProxy()?.GetType().Name;
        }

        /// <summary>
        /// The bytes print dot-separated, so Route(0, 1, 3) shows as "0.1.3" in the topology
        /// checks.
        /// </summary>
        private static RouteString Route(params byte[] route) => new RouteString { Value = route };

        private static ThunderboltDriverProxy Open(uint minor, out StandInController controller, uint major = 7)
        {
            StandInAdaptersFactory factory = new StandInAdaptersFactory(new StandInSettings { ApiMajor = major, ApiMinor = minor });
            controller = factory.Controllers[0];
            // The major defaults to 7. Single throws unless exactly one proxy is created, and the
            // out controller lets dispatcher tests connect devices and count open queues.
            return ThunderboltDriverProxiesFactory.CreateProxies(factory).Single();
        }

        private static ThunderboltDriverProxy Open(uint minor, uint major = 7) => Open(minor, out _, major);

        /// <summary>
        /// The cases show that a minor without a proxy of its own, 11 or 17, uses the one named for
        /// a lower minor, 7_10 or 7_16.
        /// </summary>
        [Theory]
        [InlineData(0u, "DriverApiProxy_7_0")]
        [InlineData(10u, "DriverApiProxy_7_10")]
        [InlineData(11u, "DriverApiProxy_7_10")]
        [InlineData(17u, "DriverApiProxy_7_16")]
        public void ApiVersion_PicksTheProxy(uint minor, string proxy)
        {
            StandInAdaptersFactory factory = new StandInAdaptersFactory(new StandInSettings { ApiMinor = minor });
            // Built straight from the first device adapter rather than through Open. The settings
            // leave the major at 7, as the version check shows.
            ProbeProxy probe = new ProbeProxy(factory.GetDeviceAdapters()[0]);

            Assert.Equal(proxy, probe.PickedProxy);
            ApiVersion version = probe.GetApiVersion();
            Assert.Equal(7u, version.major);
            // The version reported is the driver's, so minor 11 reads back as 11 even though 7_10
            // was chosen.
            Assert.Equal(minor, version.minor);
        }

        [Fact]
        public void AnotherMajorApiVersion_GivesNullFromEveryCall()
        {
            // Under major 8, each call below returns null or false rather than throwing.
            ThunderboltDriverProxy proxy = Open(0, major: 8);
            ulong powerId = 0;
            uint queue = 0;

            Assert.Null(proxy.GetApiVersion());
            Assert.Null(proxy.GetHostControllerInfo());
            Assert.Null(proxy.GetTopology());
            Assert.Null(proxy.ReadNvm(Host, 0, 16));
            Assert.Null(proxy.GetApprovedConnections());
            Assert.Null(proxy.GetRouterNvmVersion(Host));
            Assert.False(proxy.AcquireEventsQueue(ref queue));
            Assert.False(proxy.GetRtd3PowerResource(ref powerId));
            Assert.False(proxy.ConfigPciEndPointConnection(Storage, new UniqueId { Value = new byte[16] }, 3, EndPointNodeApprovalTypes.ApprovedOnce));
        }

        [Fact]
        public void HostControllerInfoAndTopology_AtAnEarlyApiVersion()
        {
            ThunderboltDriverProxy proxy = Open(0);

            HostControllerInfo info = proxy.GetHostControllerInfo();
            Assert.Equal("36:01", info.firmwareVersion.Value);
            Assert.Equal(2u, info.numberOfPorts.Value);
            Assert.Equal(SecurityLevel.UserAuthorization, info.securityLevel.Value);
            Assert.Equal(Rtd3State.RTD3, info.RTD3State.Value);
            // Fields the early version does not provide come back with Valid false.
            Assert.False(info.numOpenedDriverHandles.Valid);
            Assert.False(info.autoConnectEnabled.Valid);
            Assert.False(info.enabledPorts.Valid);

            Topology topology = proxy.GetTopology();
            HostRouterNode host = Assert.Single(topology.hostRouters);
            Assert.Equal("0", host.routeString.ToString());
            Assert.Equal(0x36, host.NvmMajorVersion.Value);
            // The host router is listed apart. Here endPoints holds the dock and then the storage
            // device.
            Assert.Equal(new[] { "0.1", "0.1.3" }, topology.endPoints.Select(d => d.routeString.ToString()));
            EndPointNode storage = topology.endPoints[1];
            Assert.Equal("Fabrikam", storage.vendorName.Value);
            Assert.Equal("Storage 200", storage.modelName.Value);
            Assert.Equal(EndPointState.WaitingForUserApproval, storage.state.Value);
            Assert.Equal(16, storage.uniqueID.Value.Length);
            Assert.False(storage.isUsb4Device.Valid);
            Assert.Equal(EndPointState.Tunneled, topology.endPoints[0].state.Value);
            Assert.Equal(1u, topology.endPoints[0].isInAcl.Value);
            InterDomainConnectionNode connection = Assert.Single(topology.interDomainConnections);
            Assert.Equal("peer-host-0", connection.remoteHostName.Value);
            Assert.Equal(InterDomainConnectionState.Connected, connection.state.Value);
        }

        [Fact]
        public void HostControllerInfoAndTopology_AtALateApiVersion()
        {
            ThunderboltDriverProxy proxy = Open(16);

            HostControllerInfo info = proxy.GetHostControllerInfo();
            Assert.Equal("36:01", info.firmwareVersion.Value);
            // At minor 16, the fields that were invalid at minor 0 carry values.
            Assert.Equal(3u, info.enabledPorts.Value);
            Assert.False(info.autoConnectEnabled.Value);
            Assert.True(info.kernelDmaProtectionEnabled.Value);
            Assert.True(info.kernelDmaProtectionInfoValid.Value);
            Assert.Equal(0u, info.numOpenedDriverHandles.Value);

            Topology topology = proxy.GetTopology();
            Assert.Single(topology.hostRouters);
            // The dock reports false and the storage device true.
            Assert.Equal(new[] { false, true }, topology.endPoints.Select(d => d.isUsb4Device.Value));
            Assert.Equal("Fabrikam", topology.endPoints[1].vendorName.Value);
            Assert.Equal(InterDomainConnectionState.Connected, Assert.Single(topology.interDomainConnections).state.Value);
        }

        [Theory]
        [InlineData(0u)]  // from the host controller info and the topology
        [InlineData(6u)]  // from the driver call
        public void RouterNvmVersion(uint minor)
        {
            ThunderboltDriverProxy proxy = Open(minor);

            NvmVersion host = proxy.GetRouterNvmVersion(Host);
            NvmVersion dock = proxy.GetRouterNvmVersion(Dock);

            Assert.Equal((36u, 1u), (host.major.Value, host.minor.Value));
            // Both paths give the same numbers: host 36.1 and dock 21.5.
            Assert.Equal((21u, 5u), (dock.major.Value, dock.minor.Value));
        }

        [Fact]
        public void RawNvmAndDromReads()
        {
            ThunderboltDriverProxy proxy = Open(13);

            byte[] start = proxy.ReadNvm(Dock, 0, 16);
            Assert.Equal(16, start.Length);
            // Bytes 4 to 11 of the first read equal the read at offset 4 of length 8, so offsets
            // address the same NVM content.
            Assert.Equal(start.Skip(4).Take(8), proxy.ReadNvm(Dock, 4, 8));
            // more than the first output buffer holds: the buffer grows
            byte[] large = proxy.ReadNvm(Host, 0, 3000);
            Assert.Equal(3000, large.Length);
            // Offset 0xFFFFFF00 plus length 0x200 ends past 2^32, and the read returns null.
            Assert.Null(proxy.ReadNvm(Dock, 0xFFFFFF00, 0x200));

            Assert.True(proxy.IsUsb4DevicesDromReadSupported);
            byte[] uniqueId = proxy.GetTopology().endPoints[1].uniqueID.Value;
            // At minor 13, a DROM read of the storage device at offset 0 returns its 16-byte
            // unique ID. At minor 12, DROM reads are reported unsupported and return null.
            Assert.Equal(uniqueId, proxy.ReadNvmDrom(Storage, 0, 16));

            ThunderboltDriverProxy older = Open(12);
            Assert.False(older.IsUsb4DevicesDromReadSupported);
            Assert.Null(older.ReadNvmDrom(Storage, 0, 16));
        }

        [Fact]
        public void I2cWriteThenRead()
        {
            ThunderboltDriverProxy proxy = Open(2);
            byte[] data = { 0xDE, 0xAD, 0xBE, 0xEF };

            Assert.True(proxy.WriteI2C(Host, 1, 16, data));

            // Data written at the pair (1, 16) reads back from the same pair. The pair (2, 16)
            // reads zeros, and a write with 9 and 0 fails.
            Assert.Equal(data, proxy.ReadI2C(Host, 1, 16, 4));
            Assert.Equal(new byte[4], proxy.ReadI2C(Host, 2, 16, 4));
            Assert.False(proxy.WriteI2C(Host, 9, 0, data));
        }

        [Fact]
        public void ApprovingADevice_AddsItToTheApprovedList_RemovingTakesItOut()
        {
            ThunderboltDriverProxy proxy = Open(3);
            // The device is found by its waiting state, not by the Storage route.
            EndPointNode storage = proxy.GetTopology().endPoints.Single(d => d.state.Value == EndPointState.WaitingForUserApproval);
            Func<List<byte[]>> approved = () => proxy.GetApprovedConnections().Select(c => c.uniqueID.Value).ToList();
            Assert.DoesNotContain(storage.uniqueID.Value, approved());

            // Approval with ApprovedAlwaysAddToPreBoot lists the device with inPreBoot set. It
            // also moves the device from waiting to Tunneled in the topology.
            Assert.True(proxy.ConfigPciEndPointConnection(storage.routeString, storage.uniqueID, storage.ConnectionID.Value, EndPointNodeApprovalTypes.ApprovedAlwaysAddToPreBoot));

            ApprovedConnectionData entry = proxy.GetApprovedConnections().Single(c => c.uniqueID.Value.SequenceEqual(storage.uniqueID.Value));
            Assert.Equal("Storage 200", entry.modelName.Value);
            Assert.True(entry.inPreBoot.Value);
            Assert.Equal(EndPointState.Tunneled, proxy.GetTopology().endPoints[1].state.Value);

            Assert.True(proxy.RemoveApprovedEndPointFromAcl(storage.uniqueID));
            Assert.DoesNotContain(storage.uniqueID.Value, approved());
            // One approved entry from before remains, and removing the same ID a second time
            // returns false.
            Assert.Single(approved());
            Assert.False(proxy.RemoveApprovedEndPointFromAcl(storage.uniqueID));
        }

        /// <summary>
        /// The do-while polls at least once. It stops on the target state or after 20 polls, so a
        /// status that never reaches the target still ends the loop and the list assertion then
        /// fails. last keeps the final status for the byte counts.
        /// </summary>
        private static List<FirmwareUpdateState> PollFirmwareUpdate(ThunderboltDriverProxy proxy, RouteString route, FirmwareUpdateState until, out FirmwareUpdateStatus last)
        {
            List<FirmwareUpdateState> states = new List<FirmwareUpdateState>();
            do
            {
                last = proxy.GetFirmwareUpdateStatus(route);
                states.Add(last.state.Value);
            }
            while (last.state.Value != until && states.Count < 20);
            return states;
        }

        [Fact]
        public void FirmwareUpdate_OneStage_MovesThroughItsStatesToDone()
        {
            ThunderboltDriverProxy proxy = Open(15);
            // A 10000-byte image whose bytes repeat every 251 values; its first 64 bytes are later
            // compared with the dock's NVM.
            byte[] image = Enumerable.Range(0, 10000).Select(i => (byte)(i % 251)).ToArray();
            Assert.False(proxy.IsTwoStageFirmwareUpdateSupported);

            Assert.True(proxy.StartFirmwareUpdate(Dock, false, image));
            Assert.False(proxy.StartFirmwareUpdate(Dock, false, image)); // one at a time

            List<FirmwareUpdateState> states = PollFirmwareUpdate(proxy, Dock, FirmwareUpdateState.Idle, out FirmwareUpdateStatus done);
            Assert.Equal(new[]
            {
                FirmwareUpdateState.WritingToNvm, FirmwareUpdateState.WritingToNvm, FirmwareUpdateState.WritingToNvm,
                FirmwareUpdateState.Authenticating, FirmwareUpdateState.PowerCycling, FirmwareUpdateState.Idle,
            }, states);
            Assert.Equal(10000u, done.bytesWritten.Value);
            Assert.Equal(10000u, done.imageLength.Value);
            // The update writes the image from NVM offset 0, as the first 64 bytes read back show.
            Assert.Equal(image.Take(64), proxy.ReadNvm(Dock, 0, 64));
        }

        [Fact]
        public void FirmwareUpdate_TwoStage_From716()
        {
            ThunderboltDriverProxy proxy = Open(16);
            byte[] image = Enumerable.Range(0, 5000).Select(i => (byte)(i % 13)).ToArray();
            Assert.True(proxy.IsTwoStageFirmwareUpdateSupported);

            Assert.True(proxy.WriteEndPointFirmware(Storage, image));
            Assert.False(proxy.AuthenticateEndPointFirmware(Storage)); // not written yet
            List<FirmwareUpdateState> written = PollFirmwareUpdate(proxy, Storage, FirmwareUpdateState.FinishedWriteToNvm, out _);
            // Authentication fails before polling reaches FinishedWriteToNvm and succeeds after
            // it, so the two polls cover the write stage and the authenticate stage.
            Assert.True(proxy.AuthenticateEndPointFirmware(Storage));
            List<FirmwareUpdateState> authenticated = PollFirmwareUpdate(proxy, Storage, FirmwareUpdateState.Idle, out FirmwareUpdateStatus done);

            Assert.Equal(new[] { FirmwareUpdateState.WritingToNvm, FirmwareUpdateState.WritingToNvm, FirmwareUpdateState.FinishedWriteToNvm }, written);
            Assert.Equal(new[] { FirmwareUpdateState.Authenticating, FirmwareUpdateState.PowerCycling, FirmwareUpdateState.Idle }, authenticated);
            Assert.Equal(5000u, done.bytesWritten.Value);
        }

        [Fact]
        public async Task DriverEventsDispatcher_HandsAQueuedDeviceConnectedEventToItsHandler()
        {
            ThunderboltDriverProxy proxy = Open(12, out StandInController controller);
            DriverEventsDispatcher dispatcher = new DriverEventsDispatcher(proxy);
            TaskCompletionSource<DriverEventData> received = new TaskCompletionSource<DriverEventData>();
            // TrySetResult ignores any later event instead of throwing on a second result.
            dispatcher.OnDeviceConnected += (sender, e) => received.TrySetResult(e.data);

            // The device is connected only once the dispatcher holds an event queue, and it has up
            // to 5 seconds to open one.
            Task<bool> run = Task.Run(dispatcher.ThreadProc);
            Assert.True(SpinWait.SpinUntil(() => controller.OpenEventQueues == 1, 5000));
            // The last argument comes back as isUsb4Device true on the event's endpoint.
            byte[] uniqueId = controller.ConnectDevice(new byte[] { 0, 1, 5 }, "Northwind", "Display 300", true);

            DriverEventData data = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));
            EndPointNode device = data.endPointInfo.Value;
            Assert.Equal(DriverEventType.DeviceConnected, data.type.Value);
            Assert.Equal("Display 300", device.modelName.Value);
            Assert.Equal("0.1.5", device.routeString.ToString());
            Assert.Equal(uniqueId, device.uniqueID.Value);
            Assert.True(device.isUsb4Device.Value);

            dispatcher.StopThreadProc();
            await run.WaitAsync(TimeSpan.FromSeconds(5));
            // Stopping the dispatcher closes its queue, and the count returns to 0.
            Assert.Equal(0, controller.OpenEventQueues);
        }

        [Theory]
        [InlineData(4u)]  // the driver numbers application events from 0
        [InlineData(9u)]  // from 1
        public async Task MultiApplicationDispatcher_HandsAnApplicationEventToItsHandler_AndStops(uint minor)
        {
            ThunderboltDriverProxy proxy = Open(minor, out StandInController controller);
            MultiApplicationDriverEventsDispatcher dispatcher = new MultiApplicationDriverEventsDispatcher(proxy);
            TaskCompletionSource<UniqueId> connected = new TaskCompletionSource<UniqueId>();
            dispatcher.OnDeviceConnected += (sender, e) => connected.TrySetResult(e.uniqueId);

            Task<bool> run = Task.Run(dispatcher.ThreadProc);
            Assert.True(SpinWait.SpinUntil(() => controller.OpenEventQueues == 1, 5000));
            // Here the last argument is false, and the handler receives only the unique ID.
            byte[] uniqueId = controller.ConnectDevice(new byte[] { 0, 1, 5 }, "Northwind", "Display 300", false);

            Assert.Equal(uniqueId, (await connected.Task.WaitAsync(TimeSpan.FromSeconds(5))).Value);
            // StopThreadProc(5000) reports true, and ThreadProc's own result is true as well.
            Assert.True(dispatcher.StopThreadProc(5000));
            Assert.True(await run.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public async Task MultiApplicationDispatcher_StartedAgainWhileRunning_KeepsItsQueue()
        {
            ThunderboltDriverProxy proxy = Open(9, out StandInController controller);
            MultiApplicationDriverEventsDispatcher dispatcher = new MultiApplicationDriverEventsDispatcher(proxy);

            Task<bool> run = Task.Run(dispatcher.ThreadProc);
            Assert.True(SpinWait.SpinUntil(() => controller.OpenEventQueues == 1, 5000));
            Thread.Sleep(100);

            // A second ThreadProc on the running dispatcher throws
            // MutliApplicationDriverEventsException and opens no second queue. The first run still
            // stops normally.
            Assert.Throws<MutliApplicationDriverEventsException>(() => dispatcher.ThreadProc());
            Assert.Equal(1, controller.OpenEventQueues);
            Assert.True(dispatcher.StopThreadProc(5000));
            Assert.True(await run.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void RouteStringAndUniqueId_CompareAndPrintByValue()
        {
            Assert.False(Dock.Equals(new RouteString()));
            // Five bytes print as four hex pairs, a colon, and then the fifth pair.
            Assert.Equal("01020304:05", new UniqueId { Value = new byte[] { 1, 2, 3, 4, 5 } }.ToString());
        }

        [Fact]
        public void Rtd3PowerResource_From72()
        {
            ulong id = 0;
            Assert.False(Open(1).GetRtd3PowerResource(ref id));

            ThunderboltDriverProxy proxy = Open(2);
            Assert.True(proxy.GetRtd3PowerResource(ref id));
            // While the resource is held, the host reads D0. Returning it once succeeds, returning
            // it again fails, and the state goes back to RTD3.
            Assert.NotEqual(0ul, id);
            Assert.Equal(Rtd3State.D0, proxy.GetHostControllerInfo().RTD3State.Value);
            Assert.True(proxy.ReturnRtd3PowerResource(id));
            Assert.False(proxy.ReturnRtd3PowerResource(id));
            Assert.Equal(Rtd3State.RTD3, proxy.GetHostControllerInfo().RTD3State.Value);
        }

        [Fact]
        public void ControlDeviceSymbolicLink_From72()
        {
            Assert.Null(Open(1).GetControlDeviceSymbolicLink());

            string link = Open(2).GetControlDeviceSymbolicLink();

            // From minor 2, the link has no NUL characters, starts with \\?\ and ends with the
            // braced driver interface GUID constant. Minor 1 gives null.
            Assert.DoesNotContain('\0', link);
            Assert.StartsWith(@"\\?\", link);
            Assert.EndsWith("{" + ThunderboltDriverProxy.ThunderboltDriverInterfaceGuid + "}", link);
        }

        [Fact]
        public void InterDomainConnectionControl_From77()
        {
            Assert.False(Open(6).InterDomainConnectionControl(Route(0, 2), InterDomainConnectionControlActionTypes.Disconnect));
            ThunderboltDriverProxy proxy = Open(7);
            Func<InterDomainConnectionState> state = () => proxy.GetTopology().interDomainConnections.Single().state.Value;

            Assert.True(proxy.InterDomainConnectionControl(Route(0, 2), InterDomainConnectionControlActionTypes.Disconnect));
            Assert.Equal(InterDomainConnectionState.LoggedOut, state());
            Assert.True(proxy.InterDomainConnectionControl(Route(0, 2), InterDomainConnectionControlActionTypes.Reconnect));
            Assert.Equal(InterDomainConnectionState.Connected, state());
            // Minor 6 refuses the call. From 7, disconnect gives LoggedOut and reconnect gives
            // Connected, and route 0.3, which has no connection, gives false.
            Assert.False(proxy.InterDomainConnectionControl(Route(0, 3), InterDomainConnectionControlActionTypes.Disconnect));
        }

        [Fact]
        public void RetimerRegisters_ReadAndWrite_From710_HpdToggle_From715()
        {
            ThunderboltDriverProxy before = Open(9);
            // Before minor 10, retimer access is reported unsupported and reads return null.
            Assert.False(before.IsOnBoardRetimerAccessSupported);
            Assert.Null(before.ReadOnBoardRetimerSideBandReg(Host, 0x40, 0, 1));

            ThunderboltDriverProxy proxy = Open(10);
            uint[] values = { 0x11111111, 0x22222222, 0x33333333 };
            Assert.True(proxy.IsOnBoardRetimerAccessSupported);
            Assert.True(proxy.WriteOnBoardRetimerSideBandReg(Host, 0x40, 4, values));
            Assert.Equal(values, proxy.ReadOnBoardRetimerSideBandReg(Host, 0x40, 4, 3));
            // Reading two registers from 3 gives 0 for register 3, which was never written, and
            // the first written value for register 4.
            Assert.Equal(new uint[] { 0, 0x11111111 }, proxy.ReadOnBoardRetimerSideBandReg(Host, 0x40, 3, 2));
            // No retimer sits at 0x41, so the read returns null.
            Assert.Null(proxy.ReadOnBoardRetimerSideBandReg(Host, 0x41, 0, 1));
            // Register access starts at minor 10, but the HPD toggle works only from 15, as the
            // last two checks show.
            Assert.False(proxy.ToggleHpdForRetimer(Host, 0x40));

            Assert.True(Open(15).ToggleHpdForRetimer(Host, 0x40));
        }
    }
}
