// Stands in for: the Thunderbolt host-controller driver and the controller hardware behind it (Windows only).
// An in-memory host controller that answers each control code of tbt_drivers_api.ApplicationIoctlDefs through
// TbtDeviceAdapter.IDeviceAdapter the way the proxies of part 014 read it: it reads the input buffer, writes
// the reply with the wire layer's own writers (DriverApiOutputStream, or the fixed-size structures), and fails
// with ERROR_INSUFFICIENT_BUFFER when the output buffer is too small. It keeps the controller state (API version,
// host router and its devices, NVM and DROM bytes, I2C registers, approved-connections list, firmware-update
// progress, RTD3 power resources, retimer registers) and queues driver events and application events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using TbtDeviceAdapter;
using tbt_drivers_api;
using tbt_drivers_api_7_2;
using Convert = tbt_drivers_api_7_7.Convert;
using ApprovalTypes = tbt_drivers_api_7_7.ApprovePciDeviceConnectionData.ApprovalTypes;
using ActionTypes = tbt_drivers_api_7_7.InterDomainConnectionControlData.ActionTypes;
using EndPointState = tbt_drivers_api_7_7.EndPointInfo.State;
using InterDomainState = tbt_drivers_api_7_7.InterDomainConnectionInfo.State;
using UpdateState = tbt_drivers_api_7_16.FirmwareUpdateStatusOutput.State;
using UpdateStatus = tbt_drivers_api_7_7.FirmwareUpdateCompleteInfo.Status;
using EventType = tbt_drivers_api_7_12.DriverEvent.Event;

namespace TbtControllerStandIn
{
    /// <summary>Application (multi-application) event IDs as the driver numbers them from API 7.9; before, one less.</summary>
    public enum ApplicationEventId : uint
    {
        DriverAboutToRemove = 1,
        DeviceConnected,
        ApproveDeviceRequired,
        DeviceDisconnected,
        DeviceTunneled,
        DeviceSecurityLevelMismatch,
        DeviceSL2ChallengeFailed,
        InterDomainConnected,
        InterDomainDisconnected,
    }

    public class StandInController : IDeviceAdapter
    {
        private const uint ERROR_INVALID_FUNCTION = 1;
        private const uint ERROR_NOT_READY = 21;
        private const uint ERROR_INVALID_PARAMETER = 87;
        private const uint ERROR_INSUFFICIENT_BUFFER = 122;
        private const uint ERROR_BUSY = 170;
        private const uint ERROR_NO_MORE_ITEMS = 259;
        private const uint ERROR_OPERATION_ABORTED = 995;
        private const uint ERROR_NOT_FOUND = 1168;

        private const int RegisterFileSize = 256;
        private const int RetimerRegisters = 64;

        private class DriverError : Exception
        {
            public readonly uint Code;

            public DriverError(uint code)
            {
                Code = code;
            }
        }

        private class Router
        {
            public byte[] Route;
            public byte[] UniqueId;
            public string Vendor;
            public string Model;
            public ushort VendorId;
            public ushort ModelId;
            public byte NvmMajor;
            public byte NvmMinor;
            public byte[] Nvm;
            public byte[] Drom;
            public bool Usb4;
            public uint State;
            public bool Approved;
            public bool Rejected;
            public FirmwareUpdate Update;

            public string DeviceId
            {
                get { return "0x" + ModelId.ToString("X4"); }
            }

            // NVM versions are BCD bytes, shown as "major:minor"
            public string NvmVersion
            {
                get { return NvmMajor.ToString("X") + ":" + NvmMinor.ToString("X2"); }
            }
        }

        private class FirmwareUpdate
        {
            public byte[] Image;
            public bool TwoStage;
            public UpdateState State;
            public uint BytesWritten;
        }

        private class InterDomain
        {
            public byte[] Route;
            public byte[] RemoteUniqueId;
            public byte[] RemoteRoute;
            public string RemoteHostName;
            public InterDomainState State;
        }

        private class AclEntry
        {
            public byte[] UniqueId;
            public string Vendor;
            public string Model;
            public bool InPreBoot;
        }

        private class DriverEventEntry
        {
            public ulong Sequence;
            public byte[] Data;
        }

        private class ApplicationEvent
        {
            public ApplicationEventId Id;
            public byte[] Data;
        }

        private readonly StandInSettings m_settings;
        private readonly int m_index;
        private readonly object m_lock = new object();
        private readonly ThreadLocal<uint> m_lastError = new ThreadLocal<uint>();
        private readonly Dictionary<uint, Func<byte[], uint, byte[]>> m_handlers = new Dictionary<uint, Func<byte[], uint, byte[]>>();
        private readonly Dictionary<uint, uint> m_sinceMinor = new Dictionary<uint, uint>();

        private readonly Router m_host;
        private readonly List<Router> m_devices = new List<Router>();
        private readonly List<InterDomain> m_interDomains = new List<InterDomain>();
        private readonly List<AclEntry> m_acl = new List<AclEntry>();
        private readonly Dictionary<string, byte[]> m_i2c = new Dictionary<string, byte[]>();
        private readonly Dictionary<uint, uint[]> m_retimers = new Dictionary<uint, uint[]>();
        private readonly HashSet<ulong> m_powerResources = new HashSet<ulong>();
        private readonly Dictionary<uint, Queue<DriverEventEntry>> m_eventQueues = new Dictionary<uint, Queue<DriverEventEntry>>();
        private readonly Dictionary<ulong, Queue<ApplicationEvent>> m_applications = new Dictionary<ulong, Queue<ApplicationEvent>>();
        private uint m_numberOfPorts = 2;
        private uint m_nextQueueId;
        private ulong m_nextApplicationId;
        private ulong m_nextPowerResourceId;
        private ulong m_eventSequence;

        public StandInController(StandInSettings settings, int index)
        {
            m_settings = settings;
            m_index = index;

            m_host = NewRouter(new byte[] { 0 }, "Stand-in", "Host router " + index, 0x00A0, 0x0F00, 0x36, 0x01, false);
            Router dock = NewRouter(new byte[] { 0, 1 }, "Contoso", "Dock 100", 0x00A1, 0x0101, 0x21, 0x05, false);
            dock.State = (uint)EndPointState.Tunneled;
            dock.Approved = true;
            m_devices.Add(dock);
            m_acl.Add(new AclEntry { UniqueId = dock.UniqueId, Vendor = dock.Vendor, Model = dock.Model, InPreBoot = true });
            Router storage = NewRouter(new byte[] { 0, 1, 3 }, "Fabrikam", "Storage 200", 0x00B2, 0x0202, 0x10, 0x02, true);
            storage.State = (uint)EndPointState.WaitingForUserApproval;
            m_devices.Add(storage);
            m_interDomains.Add(new InterDomain
            {
                Route = new byte[] { 0, 2 },
                RemoteUniqueId = MakeUniqueId("peer" + index),
                RemoteRoute = new byte[] { 0 },
                RemoteHostName = "peer-host-" + index,
                State = InterDomainState.Connected,
            });
            for (uint port = 1; port <= m_numberOfPorts; ++port)
            {
                m_i2c[I2cKey(m_host.Route, port)] = new byte[RegisterFileSize];
            }
            m_retimers[0x40] = new uint[RetimerRegisters];

            On(ApplicationIoctlDefs.IOCTL_GET_API_VERSION, 0, GetApiVersion);
            On(ApplicationIoctlDefs.IOCTL_GET_DEVICE_INFO, 0, GetDeviceInfo);
            On(ApplicationIoctlDefs.IOCTL_GET_TOPOLOGY_INFO, 0, (input, outLength) => Reply(WriteTopology));
            On(ApplicationIoctlDefs.IOCTL_SNAPSHOT, 1, (input, outLength) => Array.Empty<byte>());
            On(ApplicationIoctlDefs.IOCTL_POWER_CYCLE, 0, (input, outLength) => Array.Empty<byte>());
            On(ApplicationIoctlDefs.IOCTL_READ_NVM, 0, (input, outLength) => ReadNvm(input, false));
            On(ApplicationIoctlDefs.IOCTL_READ_NVM_DROM, 13, (input, outLength) => ReadNvm(input, true));
            On(ApplicationIoctlDefs.IOCTL_GET_ROUTER_NVM_VERSION, 6, GetRouterNvmVersion);
            On(ApplicationIoctlDefs.IOCTL_READ_I2C, 0, ReadI2c);
            On(ApplicationIoctlDefs.IOCTL_WRITE_I2C, 0, WriteI2c);
            On(ApplicationIoctlDefs.IOCTL_ACQUIRE_EVENTS_QUEUE, 0, AcquireEventsQueue);
            On(ApplicationIoctlDefs.IOCTL_RELEASE_EVENTS_QUEUE, 0, ReleaseEventsQueue);
            On(ApplicationIoctlDefs.IOCTL_WAIT_FOR_FILTER_NOTIFICATION, 0, WaitForDriverEvent);
            On(ApplicationIoctlDefs.IOCTL_RETRIEVE_EVENT_DATA, 0, RetrieveDriverEvent);
            On(ApplicationIoctlDefs.IOCTL_APPROVE_PCI_DEVICE_CONNECTION, 0, ApproveDevice);
            On(ApplicationIoctlDefs.IOCTL_REMOVE_APPROVED_CONNECTION, 0, RemoveApprovedConnection);
            On(ApplicationIoctlDefs.IOCTL_GET_APPROVED_CONNECTIONS_LIST, 0, (input, outLength) => Reply(WriteApprovedConnections));
            On(ApplicationIoctlDefs.IOCTL_UPDATE_FIRMWARE, 0, (input, outLength) => StartFirmwareUpdate(input, false));
            On(ApplicationIoctlDefs.IOCTL_WRITE_ENDPOINT_NVM, 16, (input, outLength) => StartFirmwareUpdate(input, true));
            On(ApplicationIoctlDefs.IOCTL_AUTH_ENDPOINT_NVM, 16, AuthenticateFirmware);
            On(ApplicationIoctlDefs.IOCTL_QUERY_UPDATE_FIRMWARE_STATUS, 0, GetFirmwareUpdateStatus);
            On(ApplicationIoctlDefs.IOCTL_GET_CONTROL_DEVICE_SYMBOLIC_LINK, 2, GetControlDeviceSymbolicLink);
            On(ApplicationIoctlDefs.IOCTL_RTD3_CONTROL, 2, Rtd3Control);
            On(ApplicationIoctlDefs.IOCTL_APPLICATION_CONNECT, 4, ConnectApplication);
            On(ApplicationIoctlDefs.IOCTL_APPLICATION_DISCONNECT, 4, DisconnectApplication);
            On(ApplicationIoctlDefs.IOCTL_APPLICATION_GET_EVENT, 4, WaitForApplicationEvent);
            On(ApplicationIoctlDefs.IOCTL_INTER_DOMAIN_CONNECTION_CONTROL, 7, InterDomainConnectionControl);
            On(ApplicationIoctlDefs.IOCTL_READ_RETIMER_SIDEBAND_REG, 10, ReadRetimer);
            On(ApplicationIoctlDefs.IOCTL_WRITE_RETIMER_SIDEBAND_REG, 10, WriteRetimer);
            On(ApplicationIoctlDefs.IOCTL_TOGGLE_HPD_FOR_RETIMER, 15, ToggleHpd);
        }

        #region IDeviceAdapter

        public bool IoControl(IoctlCode ioctlCode, IntPtr inBuffer, uint inBufferLength, IntPtr outBuffer, uint outBufferLength)
        {
            byte[] input = new byte[inBufferLength];
            if (inBufferLength > 0)
            {
                Marshal.Copy(inBuffer, input, 0, input.Length);
            }

            lock (m_lock)
            {
                try
                {
                    if (!m_handlers.TryGetValue(ioctlCode.Value, out Func<byte[], uint, byte[]> handler) || !Supports(m_sinceMinor[ioctlCode.Value]))
                    {
                        throw new DriverError(ERROR_INVALID_FUNCTION);
                    }

                    byte[] reply = handler(input, outBufferLength);
                    if (reply.Length > outBufferLength)
                    {
                        throw new DriverError(ERROR_INSUFFICIENT_BUFFER);
                    }
                    if (reply.Length > 0)
                    {
                        Marshal.Copy(reply, 0, outBuffer, reply.Length);
                    }
                    m_lastError.Value = 0;
                    return true;
                }
                catch (DriverError error)
                {
                    m_lastError.Value = error.Code;
                    return false;
                }
            }
        }

        public uint GetLastError()
        {
            return m_lastError.Value;
        }

        #endregion

        #region What happens on the controller side

        /// <summary>A device is plugged in at the given route; returns its unique ID.</summary>
        public byte[] ConnectDevice(byte[] route, string vendor, string model, bool usb4)
        {
            lock (m_lock)
            {
                Router device = NewRouter(route, vendor, model, 0x00C3, (ushort)(0x0300 + m_devices.Count), 0x01, 0x00, usb4);
                bool known = m_acl.Any(entry => entry.UniqueId.SequenceEqual(device.UniqueId));
                device.Approved = known;
                device.State = (uint)(known ? EndPointState.Tunneled : EndPointState.WaitingForUserApproval);
                m_devices.Add(device);

                RaiseDriverEvent(EventType.DeviceConnected, s => WriteEndPoint(s, device));
                RaiseApplicationEvent(ApplicationEventId.DeviceConnected, device.UniqueId);
                if (!known)
                {
                    RaiseDriverEvent(EventType.ApproveDeviceRequired, s => WriteEndPoint(s, device));
                    RaiseApplicationEvent(ApplicationEventId.ApproveDeviceRequired, device.UniqueId);
                }
                return device.UniqueId;
            }
        }

        /// <summary>Event queues acquired and application connections made and not yet given back.</summary>
        public int OpenEventQueues
        {
            get { lock (m_lock) { return OpenEventQueuesLocked(); } }
        }

        #endregion

        #region Control codes

        private byte[] GetApiVersion(byte[] input, uint outLength)
        {
            return Convert.StructureToByteArray(new DriverApiVersion { major = m_settings.ApiMajor, minor = m_settings.ApiMinor });
        }

        // Read as tbt_drivers_api_7_2/7_3/7_5/7_14 DeviceInfo (data version 3); the flags and the enabled ports
        // are given from the API versions that know them.
        private byte[] GetDeviceInfo(byte[] input, uint outLength)
        {
            uint flags = (Supports(3) ? 2u : 0u) | (Supports(5) ? 4u : 0u); // kernel DMA protection on, and known
            uint rtd3State = (uint)(m_powerResources.Count > 0 ? Rtd3State.D0 : Rtd3State.RTD3);
            uint enabledPorts = Supports(14) ? (1u << (int)m_numberOfPorts) - 1 : 0;
            return Reply(s => s.Write(3u) &
                s.Write("1.0.0." + m_settings.ApiMinor) & s.Write("12:00:00") & s.Write("Jan 01 2024") & s.Write("0000000") &
                s.Write("Release") & s.Write("x64") & s.Write(m_host.Model) & s.Write((uint)m_host.ModelId) &
                s.Write("00:0D." + m_index) & s.Write(m_numberOfPorts) & s.Write(4u) & s.Write(false) &
                s.Write(true) & s.Write(m_host.NvmVersion) & s.Write(3u) & s.Write(true) &
                s.Write(rtd3State) & s.Write(true) & s.Write(true) & s.Write((uint)PreBootCount()) & s.Write((uint)SecurityLevel.UserAuthorization) &
                s.Write(0u) & s.Write((uint)OpenEventQueuesLocked()) & s.Write(flags) & s.Write(enabledPorts) &
                s.Write("Reserved") & s.Write("Reserved"));
        }

        private byte[] ReadNvm(byte[] input, bool drom)
        {
            ReadNvmIoctlInputData request = Read(new ReadNvmIoctlInputData(), input);
            Router router = RouterAt(request.m_routeString);
            byte[] source = drom ? router.Drom : router.Nvm;
            return Reply(s => new ReadNvmIoctlOutputData { m_data = Slice(source, request.m_offset, request.m_length) }.Serialize(s));
        }

        private byte[] GetRouterNvmVersion(byte[] input, uint outLength)
        {
            DriverApiInputStream s = In(input);
            uint version = 0;
            byte[] route = null;
            Check(s.Read(ref version) & s.ReadByteVector(ref route) && version == 1);
            Router router = RouterAt(route);
            return Reply(o => new tbt_drivers_api_7_6.GetRouterNvmVersionOutput { m_major = router.NvmMajor, m_minor = router.NvmMinor }.Serialize(o));
        }

        private byte[] ReadI2c(byte[] input, uint outLength)
        {
            I2cAccessIoctlReadInputData request = Read(new I2cAccessIoctlReadInputData(), input);
            byte[] registers = I2cRegisters(request.m_routeString, request.m_port);
            return Reply(s => new I2cAccessIoctlReadOutputData { m_data = Slice(registers, request.m_offset, request.m_length) }.Serialize(s));
        }

        private byte[] WriteI2c(byte[] input, uint outLength)
        {
            I2cAccessIoctlWriteInputData request = Read(new I2cAccessIoctlWriteInputData(), input);
            byte[] registers = I2cRegisters(request.m_routeString, request.m_port);
            Check(request.m_data.Length > 0 && (ulong)request.m_offset + (ulong)request.m_data.Length <= (ulong)registers.Length);
            Array.Copy(request.m_data, 0, registers, request.m_offset, request.m_data.Length);
            return Array.Empty<byte>();
        }

        private byte[] AcquireEventsQueue(byte[] input, uint outLength)
        {
            AcquireEventsQueueInputData request = FromBytes<AcquireEventsQueueInputData>(input);
            Check(request.queueType == (uint)EventQueueType.DriverEvents);
            uint id = ++m_nextQueueId;
            m_eventQueues[id] = new Queue<DriverEventEntry>();
            return Convert.StructureToByteArray(new AcquireEventsQueueOutputData { uniqueId = id });
        }

        private byte[] ReleaseEventsQueue(byte[] input, uint outLength)
        {
            ReleaseEventsQueueInputData request = FromBytes<ReleaseEventsQueueInputData>(input);
            if (!m_eventQueues.Remove(request.uniqueId))
            {
                throw new DriverError(ERROR_NOT_FOUND);
            }
            Monitor.PulseAll(m_lock);
            return Array.Empty<byte>();
        }

        // The inverted call: waits until the queue has an event (or is released) and tells its length
        private byte[] WaitForDriverEvent(byte[] input, uint outLength)
        {
            InvertedCommunicationEventInputData request = FromBytes<InvertedCommunicationEventInputData>(input);
            Queue<DriverEventEntry> queue = WaitFor(m_eventQueues, request.uniqueId);
            DriverEventEntry next = queue.Peek();
            return Convert.StructureToByteArray(new InvertedCommunicationEventData { m_eventLength = (ulong)next.Data.Length, m_sequenceNumber = next.Sequence });
        }

        private byte[] RetrieveDriverEvent(byte[] input, uint outLength)
        {
            DriverEventInputData request = FromBytes<DriverEventInputData>(input);
            if (!m_eventQueues.TryGetValue(request.uniqueId, out Queue<DriverEventEntry> queue))
            {
                throw new DriverError(ERROR_NOT_FOUND);
            }
            if (queue.Count == 0)
            {
                throw new DriverError(ERROR_NO_MORE_ITEMS);
            }
            if (queue.Peek().Data.Length > outLength)
            {
                throw new DriverError(ERROR_INSUFFICIENT_BUFFER);
            }
            return queue.Dequeue().Data;
        }

        // Read as tbt_drivers_api_7_2.ApprovePciDeviceConnectionData (data version 3)
        private byte[] ApproveDevice(byte[] input, uint outLength)
        {
            DriverApiInputStream s = In(input);
            uint version = 0, type = 0, approval = 0;
            byte[] route = null, uniqueId = null;
            byte connectionId = 0;
            Check(s.Read(ref version) & s.Read(ref type) & s.ReadByteVector(ref route) & s.ReadByteVector(ref uniqueId) &
                  s.Read(ref connectionId) & s.Read(ref approval) && version == 3 && type == 0);
            Router device = DeviceAt(route);
            Check(device.UniqueId.SequenceEqual(uniqueId) && approval <= (uint)ApprovalTypes.ApprovedAlwaysAddToPreBoot);

            if ((ApprovalTypes)approval == ApprovalTypes.Rejected)
            {
                device.Approved = false;
                device.Rejected = true;
                device.State = (uint)EndPointState.Rejected;
                return Array.Empty<byte>();
            }

            if ((ApprovalTypes)approval != ApprovalTypes.ApprovedOnce)
            {
                m_acl.RemoveAll(entry => entry.UniqueId.SequenceEqual(uniqueId));
                m_acl.Add(new AclEntry { UniqueId = device.UniqueId, Vendor = device.Vendor, Model = device.Model, InPreBoot = (ApprovalTypes)approval == ApprovalTypes.ApprovedAlwaysAddToPreBoot });
            }
            device.Approved = true;
            device.Rejected = false;
            device.State = (uint)EndPointState.Tunneled;
            RaiseDriverEvent(EventType.DeviceTunneled, o => WriteEndPoint(o, device));
            RaiseApplicationEvent(ApplicationEventId.DeviceTunneled, device.UniqueId);
            return Array.Empty<byte>();
        }

        // Read as RemoveApprovedConnectionFromAcl (data version 1)
        private byte[] RemoveApprovedConnection(byte[] input, uint outLength)
        {
            DriverApiInputStream s = In(input);
            uint version = 0;
            byte[] uniqueId = null;
            Check(s.Read(ref version) & s.ReadByteVector(ref uniqueId) && version == 1);
            if (m_acl.RemoveAll(entry => entry.UniqueId.SequenceEqual(uniqueId)) == 0)
            {
                throw new DriverError(ERROR_NOT_FOUND);
            }
            return Array.Empty<byte>();
        }

        // Read as FirmwareUpdateInfo (data version 2); the update moves on one step after each status query
        private byte[] StartFirmwareUpdate(byte[] input, bool twoStage)
        {
            DriverApiInputStream s = In(input);
            uint version = 0, reserved = 0;
            bool skipPreChecks = false;
            string reservedStr = null;
            byte[] route = null, image = null;
            Check(s.Read(ref version) & s.ReadByteVector(ref route) & s.Read(ref skipPreChecks) &
                  s.Read(ref reserved) & s.Read(ref reserved) & s.Read(ref reserved) & s.Read(ref reserved) &
                  s.Read(ref reservedStr) & s.Read(ref reservedStr) & s.ReadByteVector(ref image) && version == 2);
            Router router = RouterAt(route);
            if (router.Update != null && router.Update.State != UpdateState.Idle && router.Update.State != UpdateState.Error)
            {
                throw new DriverError(ERROR_BUSY);
            }
            Check(image.Length > 0 && image.Length <= router.Nvm.Length);

            router.Update = new FirmwareUpdate { Image = image, TwoStage = twoStage, State = UpdateState.WritingToNvm };
            if (router != m_host)
            {
                router.State = (uint)EndPointState.UpdatingFirmware;
            }
            return Array.Empty<byte>();
        }

        private byte[] AuthenticateFirmware(byte[] input, uint outLength)
        {
            tbt_drivers_api_7_16.AuthenticateEndPointFirmwareInput request = Read(new tbt_drivers_api_7_16.AuthenticateEndPointFirmwareInput(), input);
            Router router = RouterAt(request.m_routeString);
            if (router.Update == null || router.Update.State != UpdateState.FinishedWriteToNvm)
            {
                throw new DriverError(ERROR_NOT_READY);
            }
            router.Update.State = UpdateState.Authenticating;
            return Array.Empty<byte>();
        }

        // Read as FirmwareUpdateStatusInput (1) and answered as FirmwareUpdateStatusOutput (2)
        private byte[] GetFirmwareUpdateStatus(byte[] input, uint outLength)
        {
            DriverApiInputStream s = In(input);
            uint version = 0;
            byte[] route = null;
            Check(s.Read(ref version) & s.ReadByteVector(ref route) && version == 1);
            Router router = RouterAt(route);
            FirmwareUpdate update = router.Update;
            uint state = (uint)(update?.State ?? UpdateState.Idle);
            uint written = update?.BytesWritten ?? 0;
            uint length = (uint)(update?.Image.Length ?? 0);
            byte[] reply = Reply(o => o.Write(2u) & o.WriteField(route) & o.Write(state) & o.Write(written) & o.Write(length));
            if (reply.Length > outLength)
            {
                throw new DriverError(ERROR_INSUFFICIENT_BUFFER); // before the update moves on, so the retry sees this step
            }
            if (update != null)
            {
                AdvanceFirmwareUpdate(router, update);
            }
            return reply;
        }

        private void AdvanceFirmwareUpdate(Router router, FirmwareUpdate update)
        {
            switch (update.State)
            {
                case UpdateState.WritingToNvm:
                    update.BytesWritten = (uint)Math.Min(update.Image.Length, (long)update.BytesWritten + m_settings.FirmwareWriteChunk);
                    if (update.BytesWritten == update.Image.Length)
                    {
                        Array.Copy(update.Image, router.Nvm, update.Image.Length);
                        update.State = update.TwoStage ? UpdateState.FinishedWriteToNvm : UpdateState.Authenticating;
                    }
                    break;
                case UpdateState.Authenticating:
                    update.State = UpdateState.PowerCycling;
                    break;
                case UpdateState.PowerCycling:
                    update.State = UpdateState.Idle;
                    if (router != m_host)
                    {
                        router.State = (uint)EndPointState.Tunneled;
                    }
                    RaiseDriverEvent(EventType.FirmwareUpdateComplete, o => o.Write(1u) & o.WriteField(router.Route) &
                        o.Write((uint)UpdateStatus.Successful) & o.Write(update.BytesWritten) & o.Write((uint)update.Image.Length) & WriteReserved(o));
                    break;
            }
        }

        private byte[] GetControlDeviceSymbolicLink(byte[] input, uint outLength)
        {
            string link = @"\\?\STANDIN#TBT#" + m_index + "#{" + ThunderboltUwdProxy.ThunderboltDriverProxy.ThunderboltDriverInterfaceGuid + "}";
            byte[] text = Encoding.Unicode.GetBytes(link);
            GetControDevicelSymbolicLinkOutput output = new GetControDevicelSymbolicLinkOutput { length = (ulong)text.Length, name = new byte[512] };
            Array.Copy(text, output.name, text.Length);
            return Convert.StructureToByteArray(output);
        }

        private byte[] Rtd3Control(byte[] input, uint outLength)
        {
            Rtd3CtontrolInputData request = FromBytes<Rtd3CtontrolInputData>(input);
            switch ((Rtd3CtontrolInputData.Rtd3ControlType)request.type)
            {
                case Rtd3CtontrolInputData.Rtd3ControlType.GetPowerResource:
                    ulong id = ++m_nextPowerResourceId;
                    m_powerResources.Add(id);
                    return Convert.StructureToByteArray(new Rtd3CtontrolOutputData { uniqueId = id });
                case Rtd3CtontrolInputData.Rtd3ControlType.ReturnPowerResource:
                    if (!m_powerResources.Remove(request.takePowerUniqueId))
                    {
                        throw new DriverError(ERROR_NOT_FOUND);
                    }
                    return Convert.StructureToByteArray(new Rtd3CtontrolOutputData { uniqueId = request.takePowerUniqueId });
                default:
                    throw new DriverError(ERROR_INVALID_PARAMETER);
            }
        }

        private byte[] ConnectApplication(byte[] input, uint outLength)
        {
            ulong id = ++m_nextApplicationId;
            m_applications[id] = new Queue<ApplicationEvent>();
            return Convert.StructureToByteArray(new ConnectDriverToApplicationEventOutput { uniqueId = id, status = 0 });
        }

        private byte[] DisconnectApplication(byte[] input, uint outLength)
        {
            DisconnectDriverToApplicationEventInput request = FromBytes<DisconnectDriverToApplicationEventInput>(input);
            if (!m_applications.Remove(request.uniqueId))
            {
                throw new DriverError(ERROR_NOT_FOUND);
            }
            Monitor.PulseAll(m_lock);
            return Array.Empty<byte>();
        }

        private byte[] WaitForApplicationEvent(byte[] input, uint outLength)
        {
            DriverToApplicationEventInput request = FromBytes<DriverToApplicationEventInput>(input);
            if (outLength < Marshal.SizeOf<DriverToApplicationEventOutput>())
            {
                throw new DriverError(ERROR_INSUFFICIENT_BUFFER);
            }
            ApplicationEvent next = WaitFor(m_applications, request.uniqueId).Dequeue();
            DriverToApplicationEventOutput output = new DriverToApplicationEventOutput
            {
                eventId = (uint)next.Id - (Supports(9) ? 0u : 1u),
                dataLength = (ulong)next.Data.Length,
                data = new byte[1024],
            };
            Array.Copy(next.Data, output.data, next.Data.Length);
            return Convert.StructureToByteArray(output);
        }

        // Read as InterDomainConnectionControlData (data version 1, device API type 1)
        private byte[] InterDomainConnectionControl(byte[] input, uint outLength)
        {
            DriverApiInputStream s = In(input);
            uint version = 0, type = 0, action = 0;
            byte[] route = null;
            Check(s.Read(ref version) & s.Read(ref type) & s.ReadByteVector(ref route) & s.Read(ref action) && version == 1 && type == 1);
            InterDomain connection = m_interDomains.FirstOrDefault(x => x.Route.SequenceEqual(route));
            if (connection == null)
            {
                throw new DriverError(ERROR_NOT_FOUND);
            }

            bool reconnect;
            switch ((ActionTypes)action)
            {
                case ActionTypes.Disconnect: reconnect = false; break;
                case ActionTypes.Reconnect: reconnect = true; break;
                default: throw new DriverError(ERROR_INVALID_PARAMETER);
            }
            connection.State = reconnect ? InterDomainState.Connected : InterDomainState.LoggedOut;
            RaiseDriverEvent(reconnect ? EventType.InterDomainConnected : EventType.InterDomainDisconnected, o => WriteInterDomain(o, connection));
            RaiseApplicationEvent(reconnect ? ApplicationEventId.InterDomainConnected : ApplicationEventId.InterDomainDisconnected, m_host.UniqueId);
            return Array.Empty<byte>();
        }

        private byte[] ReadRetimer(byte[] input, uint outLength)
        {
            tbt_drivers_api_7_10.ReadRetimerSidebandRegInputData request = Read(new tbt_drivers_api_7_10.ReadRetimerSidebandRegInputData(), input);
            uint[] registers = Retimer(request.m_routeString, request.m_retimerSmBusAddr);
            Check(request.m_length > 0 && (ulong)request.m_regOffset + request.m_length <= (ulong)registers.Length);
            uint[] data = new uint[request.m_length];
            Array.Copy(registers, request.m_regOffset, data, 0, data.Length);
            return Reply(s => new tbt_drivers_api_7_10.ReadRetimerSidebandRegOutputData { m_data = data }.Serialize(s));
        }

        private byte[] WriteRetimer(byte[] input, uint outLength)
        {
            tbt_drivers_api_7_10.WriteRetimerSidebandRegInputData request = Read(new tbt_drivers_api_7_10.WriteRetimerSidebandRegInputData(), input);
            uint[] registers = Retimer(request.m_routeString, request.m_retimerSmBusAddr);
            Check(request.m_data.Length > 0 && (ulong)request.m_regOffset + (ulong)request.m_data.Length <= (ulong)registers.Length);
            Array.Copy(request.m_data, 0, registers, request.m_regOffset, request.m_data.Length);
            return Array.Empty<byte>();
        }

        private byte[] ToggleHpd(byte[] input, uint outLength)
        {
            tbt_drivers_api_7_15.ToggleHpdForRetimerInputData request = Read(new tbt_drivers_api_7_15.ToggleHpdForRetimerInputData(), input);
            Retimer(request.m_routeString, request.m_retimerSmBusAddr);
            return Array.Empty<byte>();
        }

        #endregion

        #region Replies in the layouts of the data classes

        // tbt_drivers_api_7_2/7_7/7_12 TopologyInfo (3): reserved, host routers, end points, inter-domain connections
        private bool WriteTopology(DriverApiOutputStream s)
        {
            bool ok = s.Write(3u) & WriteReserved(s) & s.Write(1ul) & WriteHostRouter(s) & s.Write((ulong)m_devices.Count);
            foreach (Router device in m_devices)
            {
                ok &= WriteEndPoint(s, device);
            }
            ok &= s.Write((ulong)m_interDomains.Count);
            foreach (InterDomain connection in m_interDomains)
            {
                ok &= WriteInterDomain(s, connection);
            }
            return ok;
        }

        // HostRouterInfo (5)
        private bool WriteHostRouter(DriverApiOutputStream s)
        {
            return s.Write(5u) & s.WriteField(m_host.Route) & s.Write((uint)NodeType.HostRouter) & s.Write(m_host.DeviceId) &
                s.Write(true) & s.Write(true) & s.Write(true) & s.Write((byte)1) & s.Write((byte)3) & s.Write((byte)PreBootCount()) &
                s.Write((uint)SecurityLevel.UserAuthorization) & s.Write(m_host.NvmMajor) & s.Write(m_host.NvmMinor) & s.Write(false) &
                WriteReserved(s);
        }

        // EndPointInfo (5); the first reserved uint carries the flags (USB4 device) from API 7.12
        private bool WriteEndPoint(DriverApiOutputStream s, Router device)
        {
            AclEntry acl = m_acl.FirstOrDefault(entry => entry.UniqueId.SequenceEqual(device.UniqueId));
            uint flags = Supports(12) && device.Usb4 ? 1u : 0u;
            return s.Write(5u) & s.WriteField(device.Route) & s.Write((uint)NodeType.EndPoint) & s.Write(device.Model) & s.Write(device.Vendor) &
                s.Write(true) & s.Write(false) & s.Write(device.Route.Length == 2) & s.Write(true) &
                s.WriteField(device.UniqueId) & s.Write((byte)device.Route[device.Route.Length - 1]) & s.Write(device.Approved) & s.Write(device.Rejected) &
                s.Write(acl != null && acl.InPreBoot) & s.Write((byte)0) & s.Write(device.VendorId) & s.Write(device.ModelId) &
                s.Write((byte)0) & s.Write((byte)1) & s.Write(device.Usb4) & s.Write(false) & s.Write(device.DeviceId) & s.Write(device.NvmVersion) &
                s.Write(device.State) & s.Write(acl != null ? 1u : 0u) & s.Write((uint)DevicePower.SelfPowered) &
                s.Write((uint)SecurityLevel.UserAuthorization) & s.Write(true) &
                s.Write(flags) & s.Write(0u) & s.Write(0u) & s.Write(0u) & s.Write("Reserved") & s.Write("Reserved");
        }

        // InterDomainConnectionInfo (4)
        private bool WriteInterDomain(DriverApiOutputStream s, InterDomain connection)
        {
            return s.Write(4u) & s.WriteField(connection.Route) & s.Write((uint)NodeType.InterDomainConnection) &
                s.Write(false) & s.Write(false) & s.Write(true) & s.WriteField(connection.RemoteUniqueId) & s.WriteField(m_host.UniqueId) &
                s.WriteField(m_host.Route) & s.WriteField(connection.RemoteRoute) & s.Write((uint)connection.State) &
                s.Write(connection.RemoteHostName) & WriteReserved(s);
        }

        // ApprovedConnectionsList (1) of ApprovedConnectionInfo (2)
        private bool WriteApprovedConnections(DriverApiOutputStream s)
        {
            bool ok = s.Write(1u) & s.Write((ulong)m_acl.Count);
            foreach (AclEntry entry in m_acl)
            {
                ok &= s.Write(2u) & s.WriteField(entry.UniqueId) & s.Write(entry.Model) & s.Write(entry.Vendor) & s.Write(entry.InPreBoot) & WriteReserved(s);
            }
            return ok & WriteReserved(s);
        }

        private static bool WriteReserved(DriverApiOutputStream s)
        {
            return s.Write(0u) & s.Write(0u) & s.Write(0u) & s.Write(0u) & s.Write("Reserved") & s.Write("Reserved");
        }

        #endregion

        #region Events

        // DriverEvent (4): the event type, reserved, then the event's data object
        private void RaiseDriverEvent(EventType type, Func<DriverApiOutputStream, bool> writeData)
        {
            byte[] data = Reply(s => s.Write(4u) & s.Write((uint)type) & WriteReserved(s) & writeData(s));
            foreach (Queue<DriverEventEntry> queue in m_eventQueues.Values)
            {
                queue.Enqueue(new DriverEventEntry { Sequence = ++m_eventSequence, Data = data });
            }
            Monitor.PulseAll(m_lock);
        }

        private void RaiseApplicationEvent(ApplicationEventId id, byte[] data)
        {
            foreach (Queue<ApplicationEvent> queue in m_applications.Values)
            {
                queue.Enqueue(new ApplicationEvent { Id = id, Data = data });
            }
            Monitor.PulseAll(m_lock);
        }

        // Blocks (the lock released) until the queue has an entry; fails when the queue is given back meanwhile
        private Queue<T> WaitFor<TKey, T>(Dictionary<TKey, Queue<T>> queues, TKey id)
        {
            if (!queues.TryGetValue(id, out Queue<T> queue))
            {
                throw new DriverError(ERROR_NOT_FOUND);
            }
            while (queue.Count == 0)
            {
                Monitor.Wait(m_lock);
                if (!queues.ContainsKey(id))
                {
                    throw new DriverError(ERROR_OPERATION_ABORTED);
                }
            }
            return queue;
        }

        #endregion

        #region Helpers

        private void On(TbtIoctlCode code, uint sinceMinor, Func<byte[], uint, byte[]> handler)
        {
            m_handlers[code.Value] = handler;
            m_sinceMinor[code.Value] = sinceMinor;
        }

        private bool Supports(uint sinceMinor)
        {
            return m_settings.ApiMajor != 7 || m_settings.ApiMinor >= sinceMinor;
        }

        private Router NewRouter(byte[] route, string vendor, string model, ushort vendorId, ushort modelId, byte nvmMajor, byte nvmMinor, bool usb4)
        {
            Router router = new Router
            {
                Route = route, Vendor = vendor, Model = model, VendorId = vendorId, ModelId = modelId,
                NvmMajor = nvmMajor, NvmMinor = nvmMinor, Usb4 = usb4,
                UniqueId = MakeUniqueId(m_index + "/" + vendor + "/" + model),
                Nvm = new byte[64 * 1024],
            };
            for (int i = 0; i < router.Nvm.Length; ++i)
            {
                router.Nvm[i] = (byte)(i * 31 + modelId);
            }
            byte[] text = Encoding.ASCII.GetBytes(vendor + "\0" + model + "\0");
            router.Drom = router.UniqueId.Concat(BitConverter.GetBytes(vendorId)).Concat(BitConverter.GetBytes(modelId)).Concat(text).ToArray();
            return router;
        }

        private static byte[] MakeUniqueId(string seed)
        {
            return MD5.HashData(Encoding.UTF8.GetBytes(seed));
        }

        private Router RouterAt(byte[] route)
        {
            return route != null && route.SequenceEqual(m_host.Route) ? m_host : DeviceAt(route);
        }

        private Router DeviceAt(byte[] route)
        {
            Router device = route == null ? null : m_devices.FirstOrDefault(d => d.Route.SequenceEqual(route));
            if (device == null)
            {
                throw new DriverError(ERROR_NOT_FOUND);
            }
            return device;
        }

        private static string I2cKey(byte[] route, uint port)
        {
            return string.Join(".", route) + "/" + port;
        }

        private byte[] I2cRegisters(byte[] route, uint port)
        {
            if (route == null || !m_i2c.TryGetValue(I2cKey(route, port), out byte[] registers))
            {
                throw new DriverError(ERROR_NOT_FOUND);
            }
            return registers;
        }

        // On-board retimers sit behind the host router
        private uint[] Retimer(byte[] route, uint smBusAddress)
        {
            if (route == null || !route.SequenceEqual(m_host.Route) || !m_retimers.TryGetValue(smBusAddress, out uint[] registers))
            {
                throw new DriverError(ERROR_NOT_FOUND);
            }
            return registers;
        }

        private int PreBootCount()
        {
            return m_acl.Count(entry => entry.InPreBoot);
        }

        private int OpenEventQueuesLocked()
        {
            return m_eventQueues.Count + m_applications.Count;
        }

        private static byte[] Slice(byte[] source, uint offset, uint length)
        {
            Check(length > 0 && (ulong)offset + length <= (ulong)source.Length);
            byte[] data = new byte[length];
            Array.Copy(source, offset, data, 0, length);
            return data;
        }

        private static void Check(bool valid)
        {
            if (!valid)
            {
                throw new DriverError(ERROR_INVALID_PARAMETER);
            }
        }

        private static DriverApiInputStream In(byte[] input)
        {
            return new DriverApiInputStream(new MemoryStream(input));
        }

        private static T Read<T>(T data, byte[] input) where T : IDriverApiData
        {
            Check(data.Deserialize(In(input)));
            return data;
        }

        private static byte[] Reply(Func<DriverApiOutputStream, bool> write)
        {
            MemoryStream stream = new MemoryStream();
            write(new DriverApiOutputStream(stream));
            return stream.ToArray();
        }

        private static T FromBytes<T>(byte[] input)
        {
            Check(input.Length >= Marshal.SizeOf<T>());
            return Convert.ByteArrayToStructure<T>(input);
        }

        #endregion
    }
}
