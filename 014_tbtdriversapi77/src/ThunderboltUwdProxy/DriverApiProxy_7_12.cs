/*
 * Reads the topology and single driver events in the 7.12 wire format and converts them into the
 * proxy's model types. GetTopology and RetrieveDriverEvent each run one IOCTL through the adapter
 * and deserialize the reply into a versioned struct. They then pass it to converter methods that
 * copy it field by field. The event converter reuses the topology, end-point and inter-domain
 * converters, so an event carries whichever parts the driver filled and null for the rest. A
 * failed IOCTL surfaces as a null result rather than an exception.
 */
using TbtDeviceAdapter;
using tbt_drivers_api;
using TopologyInfo = tbt_drivers_api_7_12.TopologyInfo;
using EndPointInfo = tbt_drivers_api_7_12.EndPointInfo;
using DriverEvent = tbt_drivers_api_7_12.DriverEvent;
using HostRouterInfo = tbt_drivers_api_7_7.HostRouterInfo;
using InterDomainConnectionInfo = tbt_drivers_api_7_7.InterDomainConnectionInfo;
using FirmwareUpdateCompleteInfo = tbt_drivers_api_7_7.FirmwareUpdateCompleteInfo;
using DriverEventInputData = tbt_drivers_api_7_2.DriverEventInputData;

namespace ThunderboltUwdProxy
{
    class DriverApiProxy_7_12 : DriverApiProxy_7_10
    {
        public DriverApiProxy_7_12(IDeviceAdapter adapter) : base(adapter)
        { }

        /// <summary>
        /// Returns null when the IOCTL fails. On success the whole deserialized struct is
        /// converted, so the caller gets either a full Topology or nothing.
        /// </summary>
        public override Topology GetTopology()
        {
            DeserializableIoctl retriever = new DeserializableIoctl(m_adapter, ApplicationIoctlDefs.IOCTL_GET_TOPOLOGY_INFO, 8162);
            IDriverApiData topologyInfo = new TopologyInfo();

            if (!retriever.Retrieve(ref topologyInfo, 10))
            {
                return null;
            }

            return TopologyInfoToTopology((TopologyInfo)topologyInfo);
        }

        /// <summary>
        /// Copies host routers, end points and inter-domain connections into the matching lists in
        /// that order, keeping the driver's order within each list. A null struct gives null, but a
        /// null list inside it makes foreach throw. A null end-point or connection entry is added
        /// to its list as null, because those converters return null for it.
        /// </summary>
        Topology TopologyInfoToTopology(TopologyInfo topologyInfo)
        {
            if (topologyInfo == null)
            {
                return null;
            }

            Topology driverTopology = new Topology();

            foreach (HostRouterInfo hostRouter in topologyInfo.m_hostRouters)
            {
                driverTopology.hostRouters.Add(HostRouterInfoToHostRouterNode(hostRouter));
            }

            foreach (EndPointInfo endPoint in topologyInfo.m_endPoints)
            {
                driverTopology.endPoints.Add(EndPointInfoToEndPointNode(endPoint));
            }

            foreach (InterDomainConnectionInfo interDomainConnection in topologyInfo.m_interDomainConnections)
            {
                driverTopology.interDomainConnections.Add(XDomainInfoToXDomainNode(interDomainConnection));
            }

            return driverTopology;
        }

        /// <summary>
        /// Unlike the other converters this has no null guard, so a null host router entry throws
        /// NullReferenceException when its route string is read.
        /// </summary>
        HostRouterNode HostRouterInfoToHostRouterNode(HostRouterInfo info)
        {
            // Each "member = { Value = ... }" is a nested initializer. It sets Value on the object
            // the new node already holds in that member rather than assigning a new one, so those
            // members must be non-null after construction.
            return new HostRouterNode()
            {
                nodeType = { Value = TopologyNodeType.HostRouter },
                routeString = { Value = info.m_routeString },
                deviceId = { Value = info.m_deviceId },
                hostSupportsExternalGPU = { Value = info.m_hostSupportsExternalGPU },
                RTD3Capable = { Value = info.m_RTD3Capable },
                nativeEnabled = { Value = info.m_nativeEnabled },
                preBootSupported = { Value = info.m_preBootSupported },
                ProtocolVersion = { Value = info.m_ProtocolVersion },
                NumBootAcl = { Value = info.m_NumBootAcl },
                securityLevel = { Value = (SecurityLevel)info.m_securityLevel },
                NvmMajorVersion = { Value = info.m_NvmMajorVersion },
                NvmMinorVersion = { Value = info.m_NvmMinorVersion },
                AllowOnly1stDepthUsbDevice = { Value = info.m_AllowOnly1stDepthUsbDevice }
            };
        }

        EndPointNode EndPointInfoToEndPointNode(EndPointInfo info)
        {
            if (info == null)
            {
                return null;
            }

            EndPointNode driverTopologyNode = new EndPointNode();
            driverTopologyNode.nodeType.Value = TopologyNodeType.EndPoint;
            driverTopologyNode.routeString.Value = info.m_routeString;
            driverTopologyNode.modelName.Value = info.m_modelName;
            driverTopologyNode.vendorName.Value = info.m_vendorName;
            driverTopologyNode.DeviceCertifiedForWindows.Value = info.m_DeviceCertifiedForWindows;
            driverTopologyNode.LinkAggregated.Value = info.m_LinkAggregated;
            driverTopologyNode.FirstDepthDevice.Value = info.m_FirstDepthDevice;
            driverTopologyNode.LaneSpeed20G.Value = info.m_LaneSpeed20G;
            driverTopologyNode.uniqueID.Value = info.m_uniqueID;
            driverTopologyNode.ConnectionID.Value = info.m_ConnectionID;
            driverTopologyNode.Approved.Value = info.m_Approved;
            driverTopologyNode.Rejected.Value = info.m_Rejected;
            driverTopologyNode.Boot.Value = info.m_Boot;
            driverTopologyNode.DeviceRejectionReason.Value = info.m_DeviceRejectionReason;
            driverTopologyNode.vendorId.Value = info.m_vendorId;
            driverTopologyNode.modelId.Value = info.m_modelId;
            driverTopologyNode.controllerNum.Value = info.m_controllerNum;
            driverTopologyNode.numOfControllers.Value = info.m_numOfControllers;
            driverTopologyNode.RTD3Supported.Value = info.m_RTD3Supported;
            driverTopologyNode.externalGpu.Value = info.m_externalGpu;
            driverTopologyNode.deviceId.Value = info.m_deviceId;

            // The driver string "Invalid" marks an unknown NVM version. In that case nvmVersion
            // keeps the value the new node gave it instead of taking the marker text.
            if (info.m_nvmVersion != "Invalid")
            {
                driverTopologyNode.nvmVersion.Value = info.m_nvmVersion;
            }

            driverTopologyNode.state.Value = (EndPointState)info.m_state;
            driverTopologyNode.isInAcl.Value = info.m_isInAcl;
            driverTopologyNode.devicePower.Value = info.m_devicePower;
            driverTopologyNode.securityLevel.Value = (SecurityLevel)info.m_securityLevel;
            driverTopologyNode.isUpdatable.Value = info.m_isUpdatable;
            // The raw flags word is cast to the flags enum and only the IsUsb4Device bit is read;
            // any other set bits are ignored.
            driverTopologyNode.isUsb4Device.Value = ((EndPointInfo.EndPointInfoFlags)info.m_flags).HasFlag(EndPointInfo.EndPointInfoFlags.IsUsb4Device);

            return driverTopologyNode;
        }

        protected InterDomainConnectionNode XDomainInfoToXDomainNode(InterDomainConnectionInfo info)
        {
            if (info == null)
            {
                return null;
            }

            return new InterDomainConnectionNode()
            {
                nodeType = { Value = TopologyNodeType.InterDomainConnection },
                routeString = { Value = info.m_routeString },
                approveRequired = { Value = info.m_approveRequired },
                LinkAggregated = { Value = info.m_LinkAggregated },
                LaneSpeed20G = { Value = info.m_LaneSpeed20G },
                RemoteHostRouterUniqueID = { Value = info.m_RemoteHostRouterUniqueID },
                LocalHostRouterUniqueID = { Value = info.m_LocalHostRouterUniqueID },
                LocalRouteString = { Value = info.m_LocalRouteString },
                RemoteRouteString = { Value = info.m_RemoteRouteString },
                state = { Value = (InterDomainConnectionState)info.m_state },
                remoteHostName = { Value = info.m_remoteHostName }
            };
        }

        /// <summary>
        /// The length argument sizes the output buffer. The cast to int is unchecked by default, so
        /// a value above int.MaxValue wraps instead of throwing. The input carries only the unique
        /// id, and a failed IOCTL returns null.
        /// </summary>
        public override DriverEventData RetrieveDriverEvent(uint uniqueId, ulong length)
        {
            DeserializableFixedInputIoctl<DriverEventInputData> retriever = new DeserializableFixedInputIoctl<DriverEventInputData>(m_adapter, ApplicationIoctlDefs.IOCTL_RETRIEVE_EVENT_DATA, (int)length);
            DriverEventInputData inputData = new DriverEventInputData();
            inputData.uniqueId = uniqueId;

            IDriverApiData driverEvent = new DriverEvent();

            if (!retriever.Retrieve(inputData, ref driverEvent, 10))
            {
                return null;
            }

            return DriverEventToDriverEventData((DriverEvent)driverEvent);
        }

        /// <summary>
        /// Each sub-part goes through a converter that returns null for a null input. An event that
        /// fills only its end-point part therefore yields null topology, inter-domain and
        /// firmware-update parts. The event type is cast from the raw number without a range check.
        /// </summary>
        DriverEventData DriverEventToDriverEventData(DriverEvent driverEvent)
        {
            return new DriverEventData()
            {
                type = { Value = (DriverEventType)driverEvent.m_event },
                topologyInfo = { Value = TopologyInfoToTopology(driverEvent.m_topologyInfo) },
                endPointInfo = { Value = EndPointInfoToEndPointNode(driverEvent.m_endPointInfo) },
                interDomainConnectionInfo = { Value = XDomainInfoToXDomainNode(driverEvent.m_interDomainConnectionInfo) },
                firmwareUpdateCompleteInfo = { Value = FwUpdateEventInfoToInfo(driverEvent.m_firmwareUpdateCompleteInfo) }
            };
        }

        /// <summary>
        /// A null info gives null. The status number is cast to FirmwareUpdateCompleteStatus
        /// unchecked, so an undefined value passes through as a bare number.
        /// </summary>
        FirmwareUpdateCompleteEventInfo FwUpdateEventInfoToInfo(FirmwareUpdateCompleteInfo info)
        {
            if (info == null)
            {
                return null;
            }

            return new FirmwareUpdateCompleteEventInfo()
            {
                routeString = { Value = info.m_routeString },
                status = { Value = (FirmwareUpdateCompleteStatus)info.m_status },
                bytesWritten = { Value = info.m_bytesWritten },
                imageLength = { Value = info.m_imageLength }
            };
        }
    }
}
