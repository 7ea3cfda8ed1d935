/*
 * Turns calls on the abstract driver proxy into Thunderbolt driver IOCTLs sent through the
 * inherited m_adapter. Each method builds a request object from the tbt_drivers_api_7_2 types,
 * lets an ioctl helper serialize it, and copies the deserialized reply field by field into the
 * proxy's own model classes, such as HostControllerInfo, Topology and DriverEventData. Queries
 * return null when the driver call fails, except GetApprovedConnections, which returns an empty
 * list. Commands return the success of the driver call as a bool. The event methods are used in
 * sequence: AcquireEventsQueue yields a uniqueId that WaitForDriverEvent, RetrieveDriverEvent and
 * ReleaseEventsQueue then send back to the driver. Features this level lacks, such as snapshots,
 * multi-application events and retimer access, return false or null without calling the driver.
 */
namespace ThunderboltUwdProxy
{
    using System.Collections.Generic;

    /// <summary>
    /// Has no fields of its own: every driver call goes through the m_adapter inherited from
    /// DriverApiProxy, which receives the adapter given to the constructor.
    /// </summary>
    internal class DriverApiProxy_7_0 : DriverApiProxy
    {
        public DriverApiProxy_7_0(TbtDeviceAdapter.IDeviceAdapter adapter)
            : base(adapter)
        {
        }

        /// <summary>
        /// Sends IOCTL_GET_DEVICE_INFO, with 512 as the helper's size argument. On success it
        /// copies each DeviceInfo field into the new HostControllerInfo. A failed Retrieve returns
        /// null, so a partly filled object never reaches the caller.
        /// </summary>
        public override HostControllerInfo GetHostControllerInfo()
        {
            HostControllerInfo info = new HostControllerInfo();
            // Retrieve takes outData by ref as the IDriverApiData interface, so each read below
            // casts it back to DeviceInfo.
            tbt_drivers_api.IDriverApiData outData = new tbt_drivers_api_7_2.DeviceInfo();
            tbt_drivers_api.DeserializableIoctl deserializableIoctl = new tbt_drivers_api.DeserializableIoctl(m_adapter, tbt_drivers_api.ApplicationIoctlDefs.IOCTL_GET_DEVICE_INFO, 512);
            if (!deserializableIoctl.Retrieve(ref outData))
            {
                return null;
            }

            info.driverVersion.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_driverVersion;
            info.driverBuildTime.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_driverBuildTime;
            info.driverBuildDate.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_driverBuildDate;
            info.driverBuildGitHash.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_driverBuildGitHash;
            info.driverBuildConfiguration.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_driverBuildConfiguration;
            info.driverBuildPlatform.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_driverBuildPlatform;
            info.hostControllerName.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_hostControllerName;
            info.hostControllerDeviceId.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_hostControllerDeviceId;
            info.busDeviceFunction.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_busDeviceFunction;
            info.numberOfPorts.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_numberOfPorts;
            info.thunderboltGeneration.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_thunderboltGeneration;
            info.inSafeMode.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_inSafeMode;
            info.hostRouterInfoValid.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_hostRouterInfoValid;
            info.firmwareVersion.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_firmwareVersion;
            info.ProtocolVersion.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_ProtocolVersion;
            info.hostSupportsExternalGPU.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_hostSupportsExternalGPU;
            // The RTD3 value is cast to Rtd3State by number. C# enum casts do not check the value,
            // so an unknown number passes through as an unnamed enum value.
            info.RTD3State.Value = (Rtd3State)((tbt_drivers_api_7_2.DeviceInfo)outData).m_RTD3State;
            info.nativeEnabled.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_nativeEnabled;
            info.preBootSupported.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_preBootSupported;
            info.NumBootAcl.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_NumBootAcl;
            // Driver levels of 5 or more are turned into 255 before the cast, and 0 to 4 pass
            // through. For example, a raw 3 becomes (SecurityLevel)3 and a raw 7 becomes
            // (SecurityLevel)255.
            info.securityLevel.Value = (SecurityLevel)((((tbt_drivers_api_7_2.DeviceInfo)outData).m_securityLevel >= 5) ? 255 : ((tbt_drivers_api_7_2.DeviceInfo)outData).m_securityLevel);
            info.initializing.Value = ((tbt_drivers_api_7_2.DeviceInfo)outData).m_initializing;

            return info;
        }

        public override bool Snapshot()
        {
            // Not supported
            return false;
        }

        public override string GetControlDeviceSymbolicLink()
        {
            // Not supported
            return null;
        }

        /// <summary>
        /// Leaves uniqueId as the caller passed it.
        /// </summary>
        public override bool GetRtd3PowerResource(ref ulong uniqueId)
        {
            // Not supported
            return false;
        }

        public override bool ReturnRtd3PowerResource(ulong uniqueId)
        {
            // Not supported
            return false;
        }

        /// <summary>
        /// Sends IOCTL_POWER_CYCLE with no input or output buffer (null pointers and zero lengths)
        /// and returns the adapter's success flag.
        /// </summary>
        public override bool RunPowerCycle()
        {
            return m_adapter.IoControl((TbtDeviceAdapter.IoctlCode)tbt_drivers_api.ApplicationIoctlDefs.IOCTL_POWER_CYCLE, System.IntPtr.Zero, 0, System.IntPtr.Zero, 0);
        }

        /// <summary>
        /// Sends the route string, offset and length in a ReadNvmIoctlInputData and returns the
        /// m_data bytes of the reply, or null if the round trip fails. The helper gets the fixed
        /// arguments 512 and 1024, independent of the requested length.
        /// </summary>
        public override byte[] ReadNvm(RouteString routeString, uint offset, uint length)
        {
            tbt_drivers_api.DeserializableSerializableIoctl deserializer = new tbt_drivers_api.DeserializableSerializableIoctl(m_adapter, tbt_drivers_api.ApplicationIoctlDefs.IOCTL_READ_NVM, 512, 1024);
            tbt_drivers_api_7_2.ReadNvmIoctlInputData inData = new tbt_drivers_api_7_2.ReadNvmIoctlInputData();
            inData.m_routeString = routeString.Value;
            inData.m_length = length;
            inData.m_offset = offset;
            tbt_drivers_api.IDriverApiData outData = new tbt_drivers_api_7_2.ReadNvmIoctlOutputData();
            if (!deserializer.Retrieve(inData, ref outData))
            {
                return null;
            }

            return ((tbt_drivers_api_7_2.ReadNvmIoctlOutputData)outData).m_data;
        }

        /// <summary>
        /// Fetches the whole topology in one IOCTL_GET_TOPOLOGY_INFO call and converts it through
        /// TopologyInfoToTopology. A failed call returns null.
        /// </summary>
        public override Topology GetTopology()
        {
            tbt_drivers_api.DeserializableIoctl deserializableIoctl = new tbt_drivers_api.DeserializableIoctl(m_adapter, tbt_drivers_api.ApplicationIoctlDefs.IOCTL_GET_TOPOLOGY_INFO, 8162);
            tbt_drivers_api.IDriverApiData outData = new tbt_drivers_api_7_2.TopologyInfo();
            if (!deserializableIoctl.Retrieve(ref outData))
            {
                return null;
            }

            return TopologyInfoToTopology((tbt_drivers_api_7_2.TopologyInfo)outData);
        }

        /// <summary>
        /// Shared by GetTopology and DriverEventToDriverEventData. A null input returns null, which
        /// lets the event conversion pass an absent m_topologyInfo straight through.
        /// </summary>
        protected Topology TopologyInfoToTopology(tbt_drivers_api_7_2.TopologyInfo topologyInfo)
        {
            if (topologyInfo == null)
            {
                return null;
            }

            Topology topology = new Topology();
            // Host routers, endpoints and inter-domain connections are copied into the three lists
            // in the driver's order. A null endpoint or connection entry becomes a null list item,
            // because those converters return null for null.
            foreach (tbt_drivers_api_7_2.HostRouterInfo info in topologyInfo.m_hostRouters)
            {
                topology.hostRouters.Add(HostRouterInfoToHostRouterNode(info));
            }

            foreach (tbt_drivers_api_7_2.EndPointInfo info in topologyInfo.m_endPoints)
            {
                topology.endPoints.Add(EndPointInfoToEndPointNode(info));
            }

            foreach (tbt_drivers_api_7_2.InterDomainConnectionInfo info in topologyInfo.m_interDomainConnections)
            {
                topology.interDomainConnections.Add(XDomainInfoToXDomainNode(info));
            }

            return topology;
        }

        /// <summary>
        /// Virtual, so a derived proxy can change how host routers are mapped. Unlike the endpoint
        /// and connection converters, it reads info without a null check.
        /// </summary>
        protected virtual HostRouterNode HostRouterInfoToHostRouterNode(tbt_drivers_api_7_2.HostRouterInfo info)
        {
            HostRouterNode node = new HostRouterNode();
            node.nodeType.Value = TopologyNodeType.HostRouter;
            node.routeString.Value = (info.m_routeString);
            node.deviceId.Value = (info.m_deviceId);
            node.hostSupportsExternalGPU.Value = (info.m_hostSupportsExternalGPU);
            node.RTD3Capable.Value = (info.m_RTD3Capable);
            node.nativeEnabled.Value = (info.m_nativeEnabled);
            node.preBootSupported.Value = (info.m_preBootSupported);
            node.ProtocolVersion.Value = (info.m_ProtocolVersion);
            node.NumBootAcl.Value = (info.m_NumBootAcl);
            // Uses the same mapping as GetHostControllerInfo: a level of 5 or more becomes 255,
            // and anything lower is kept.
            node.securityLevel.Value = (SecurityLevel)((info.m_securityLevel >= 5) ? 255 : info.m_securityLevel);
            node.NvmMajorVersion.Value = (info.m_NvmMajorVersion);
            node.NvmMinorVersion.Value = (info.m_NvmMinorVersion);
            node.AllowOnly1stDepthUsbDevice.Value = (info.m_AllowOnly1stDepthUsbDevice);

            return node;
        }

        /// <summary>
        /// Copies every EndPointInfo field into a new EndPointNode. A null input gives a null
        /// output.
        /// </summary>
        protected EndPointNode EndPointInfoToEndPointNode(tbt_drivers_api_7_2.EndPointInfo info)
        {
            if (info == null)
            {
                return null;
            }

            EndPointNode node = new EndPointNode();
            node.nodeType.Value = TopologyNodeType.EndPoint;
            node.routeString.Value = info.m_routeString;
            node.modelName.Value = info.m_modelName;
            node.vendorName.Value = info.m_vendorName;
            node.DeviceCertifiedForWindows.Value = info.m_DeviceCertifiedForWindows;
            node.LinkAggregated.Value = info.m_LinkAggregated;
            node.FirstDepthDevice.Value = info.m_FirstDepthDevice;
            node.LaneSpeed20G.Value = info.m_LaneSpeed20G;
            node.uniqueID.Value = info.m_uniqueID;
            node.ConnectionID.Value = info.m_ConnectionID;
            node.Approved.Value = info.m_Approved;
            node.Rejected.Value = info.m_Rejected;
            node.Boot.Value = info.m_Boot;
            node.DeviceRejectionReason.Value = info.m_DeviceRejectionReason;
            node.vendorId.Value = info.m_vendorId;
            node.modelId.Value = info.m_modelId;
            node.controllerNum.Value = info.m_controllerNum;
            node.numOfControllers.Value = info.m_numOfControllers;
            node.RTD3Supported.Value = info.m_RTD3Supported;
            node.externalGpu.Value = info.m_externalGpu;
            node.deviceId.Value = info.m_deviceId;
            // The literal text "Invalid" counts as no version, so nvmVersion is not assigned.
            // GetRouterNvmVersion returns null when it finds that value null.
            if (info.m_nvmVersion != "Invalid")
            {
                node.nvmVersion.Value = info.m_nvmVersion;
            }

            node.state.Value = (EndPointState)info.m_state;
            node.isInAcl.Value = info.m_isInAcl;
            node.devicePower.Value = info.m_devicePower;
            // Unlike the host router paths, the endpoint security level is cast as it comes, with
            // no mapping of 5 or more to 255.
            node.securityLevel.Value = (SecurityLevel)info.m_securityLevel;
            node.isUpdatable.Value = info.m_isUpdatable;

            return node;
        }

        /// <summary>
        /// Builds an InterDomainConnectionNode that holds both the local and the remote route
        /// strings and unique ids. A null input gives a null output.
        /// </summary>
        protected InterDomainConnectionNode XDomainInfoToXDomainNode(tbt_drivers_api_7_2.InterDomainConnectionInfo info)
        {
            if (info == null)
            {
                return null;
            }

            InterDomainConnectionNode node = new InterDomainConnectionNode();
            node.nodeType.Value = TopologyNodeType.InterDomainConnection;
            node.routeString.Value = info.m_routeString;
            node.approveRequired.Value = info.m_approveRequired;
            node.LinkAggregated.Value = info.m_LinkAggregated;
            node.LaneSpeed20G.Value = info.m_LaneSpeed20G;
            node.RemoteHostRouterUniqueID.Value = info.m_RemoteHostRouterUniqueID;
            node.LocalHostRouterUniqueID.Value = info.m_LocalHostRouterUniqueID;
            node.LocalRouteString.Value = info.m_LocalRouteString;
            node.RemoteRouteString.Value = info.m_RemoteRouteString;
            // Cast by number to InterDomainConnectionState, with no range check.
            node.state.Value = (InterDomainConnectionState)info.m_state;
            node.remoteHostName.Value = info.m_remoteHostName;

            return node;
        }

        /// <summary>
        /// Asks the driver for an events queue of type 0. Only on ERROR_SUCCESS is the id written
        /// to uniqueId; on failure uniqueId keeps the caller's value. WaitForDriverEvent,
        /// RetrieveDriverEvent and ReleaseEventsQueue each send this same id.
        /// </summary>
        public override bool AcquireEventsQueue(ref uint uniqueId)
        {
            tbt_drivers_api.WriteReadIoctl<tbt_drivers_api_7_2.AcquireEventsQueueInputData, tbt_drivers_api_7_2.AcquireEventsQueueOutputData> ioctl = new tbt_drivers_api.WriteReadIoctl<tbt_drivers_api_7_2.AcquireEventsQueueInputData, tbt_drivers_api_7_2.AcquireEventsQueueOutputData>(m_adapter, tbt_drivers_api.ApplicationIoctlDefs.IOCTL_ACQUIRE_EVENTS_QUEUE);
            tbt_drivers_api_7_2.AcquireEventsQueueInputData inData;
            inData = new tbt_drivers_api_7_2.AcquireEventsQueueInputData();
            inData.queueType = 0;

            tbt_drivers_api_7_2.AcquireEventsQueueOutputData outData;
            outData = new tbt_drivers_api_7_2.AcquireEventsQueueOutputData();

            uint status = ioctl.Run(inData, ref outData);
            if (status != (uint)Win32error.ERROR_SUCCESS)
            {
                return false;
            }

            uniqueId = outData.uniqueId;
            return true;
        }

        /// <summary>
        /// Hands the queue back, sending queue type 0 and the uniqueId. Any status other than
        /// ERROR_SUCCESS gives false.
        /// </summary>
        public override bool ReleaseEventsQueue(uint uniqueId)
        {
            tbt_drivers_api.WriteIoctl<tbt_drivers_api_7_2.ReleaseEventsQueueInputData> ioctl = new tbt_drivers_api.WriteIoctl<tbt_drivers_api_7_2.ReleaseEventsQueueInputData>(m_adapter, tbt_drivers_api.ApplicationIoctlDefs.IOCTL_RELEASE_EVENTS_QUEUE);
            tbt_drivers_api_7_2.ReleaseEventsQueueInputData inData = new tbt_drivers_api_7_2.ReleaseEventsQueueInputData();
            inData.queueType = 0;
            inData.uniqueId = uniqueId;

            uint status = ioctl.Write(inData);
            if (status != (uint)Win32error.ERROR_SUCCESS)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends IOCTL_WAIT_FOR_FILTER_NOTIFICATION for the queue. On success it returns only the
        /// event's sequence number and length; the event body is fetched separately with
        /// RetrieveDriverEvent. A failed status returns null.
        /// </summary>
        public override DriverEventInfo WaitForDriverEvent(uint uniqueId)
        {
            tbt_drivers_api.WriteReadIoctl<tbt_drivers_api_7_2.InvertedCommunicationEventInputData, tbt_drivers_api_7_2.InvertedCommunicationEventData> ioctl = new tbt_drivers_api.WriteReadIoctl<tbt_drivers_api_7_2.InvertedCommunicationEventInputData, tbt_drivers_api_7_2.InvertedCommunicationEventData>(m_adapter, tbt_drivers_api.ApplicationIoctlDefs.IOCTL_WAIT_FOR_FILTER_NOTIFICATION);

            tbt_drivers_api_7_2.InvertedCommunicationEventInputData inData;
            inData = new tbt_drivers_api_7_2.InvertedCommunicationEventInputData();
            inData.queueType = 0;
            inData.uniqueId = uniqueId;

            tbt_drivers_api_7_2.InvertedCommunicationEventData outData;
            outData = new tbt_drivers_api_7_2.InvertedCommunicationEventData();

            uint status = (uint)ioctl.Run(inData, ref outData);
            if (status != (uint)Win32error.ERROR_SUCCESS)
            {
                return null;
            }

            DriverEventInfo driverEventInfo = new DriverEventInfo();
            driverEventInfo.sequenceNumber.Value = outData.m_sequenceNumber;
            driverEventInfo.eventLength.Value = outData.m_eventLength;

            return driverEventInfo;
        }

        /// <summary>
        /// Fetches the event body for the queue id and passes length as the helper's size argument.
        /// The ulong is cast to int without a checked context, so, for example, 4294967296 (2^32)
        /// wraps to 0. On success the DriverEvent is converted; on failure the method returns null.
        /// </summary>
        public override DriverEventData RetrieveDriverEvent(uint uniqueId, ulong length)
        {
            tbt_drivers_api.DeserializableFixedInputIoctl<tbt_drivers_api_7_2.DriverEventInputData> ioctl = new tbt_drivers_api.DeserializableFixedInputIoctl<tbt_drivers_api_7_2.DriverEventInputData>(m_adapter, tbt_drivers_api.ApplicationIoctlDefs.IOCTL_RETRIEVE_EVENT_DATA, (int)length);
            tbt_drivers_api_7_2.DriverEventInputData inData;
            inData = new tbt_drivers_api_7_2.DriverEventInputData();
            inData.uniqueId = uniqueId;

            tbt_drivers_api.IDriverApiData outData;
            outData = new tbt_drivers_api_7_2.DriverEvent();

            if (ioctl.Retrieve(inData, ref outData))
            {
                return DriverEventToDriverEventData((tbt_drivers_api_7_2.DriverEvent)outData);
            }

            return null;
        }

        /// <summary>
        /// Converts the firmware-update completion payload, casting m_status by number to
        /// FirmwareUpdateCompleteStatus. A null input gives a null output.
        /// </summary>
        protected FirmwareUpdateCompleteEventInfo FwUpdateEventInfoToInfo(tbt_drivers_api_7_2.FirmwareUpdateCompleteInfo info)
        {
            if (info == null)
            {
                return null;
            }

            FirmwareUpdateCompleteEventInfo fwUpdateEventInfo = new FirmwareUpdateCompleteEventInfo();
            fwUpdateEventInfo.routeString.Value = info.m_routeString;
            fwUpdateEventInfo.status.Value = (FirmwareUpdateCompleteStatus)info.m_status;
            fwUpdateEventInfo.bytesWritten.Value = info.m_bytesWritten;
            fwUpdateEventInfo.imageLength.Value = info.m_imageLength;

            return fwUpdateEventInfo;
        }

        /// <summary>
        /// Each sub-converter maps null to null, so each of the four payload fields stays null
        /// unless the driver event carries that part. The event type is cast by number to
        /// DriverEventType. driverEvent itself is not null-checked; RetrieveDriverEvent only passes
        /// in a successful result.
        /// </summary>
        protected DriverEventData DriverEventToDriverEventData(tbt_drivers_api_7_2.DriverEvent driverEvent)
        {
            DriverEventData eventData = new DriverEventData();
            eventData.type.Value = (DriverEventType)driverEvent.m_event;
            eventData.topologyInfo.Value = TopologyInfoToTopology(driverEvent.m_topologyInfo);
            eventData.endPointInfo.Value = EndPointInfoToEndPointNode(driverEvent.m_endPointInfo);
            eventData.interDomainConnectionInfo.Value = XDomainInfoToXDomainNode(driverEvent.m_interDomainConnectionInfo);
            eventData.firmwareUpdateCompleteInfo.Value = FwUpdateEventInfoToInfo(driverEvent.m_firmwareUpdateCompleteInfo);
            return eventData;
        }

        /// <summary>
        /// Serializes the route string, unique id, connection id and approval type, sends
        /// IOCTL_APPROVE_PCI_DEVICE_CONNECTION, and returns the helper's bool.
        /// </summary>
        public override bool ConfigPciEndPointConnection(RouteString routeString, UniqueId uniqueID, byte ConnectionID, EndPointNodeApprovalTypes approvalType)
        {
            tbt_drivers_api_7_2.ApprovePciDeviceConnectionData inData = new tbt_drivers_api_7_2.ApprovePciDeviceConnectionData();
            inData.m_routeString = routeString.Value;
            inData.m_uniqueID = uniqueID.Value;
            inData.m_ConnectionID = ConnectionID;
            // The public approval enum is converted to the driver's ApprovalTypes by numeric
            // value, so both enums must keep the same number for each member.
            inData.m_approvalType = (tbt_drivers_api_7_2.ApprovePciDeviceConnectionData.ApprovalTypes)approvalType;
            tbt_drivers_api.SerializableIoctl ioctl = new tbt_drivers_api.SerializableIoctl(m_adapter, tbt_drivers_api.ApplicationIoctlDefs.IOCTL_APPROVE_PCI_DEVICE_CONNECTION, 128);
            return ioctl.Run(inData);
        }

        /// <summary>
        /// Sends only the unique id with IOCTL_REMOVE_APPROVED_CONNECTION, with 128 as the fixed
        /// size argument, the same as approval.
        /// </summary>
        public override bool RemoveApprovedEndPointFromAcl(UniqueId uniqueID)
        {
            tbt_drivers_api_7_2.RemoveApprovedConnectionFromAcl inData = new tbt_drivers_api_7_2.RemoveApprovedConnectionFromAcl();
            inData.m_uniqueID = uniqueID.Value;
            tbt_drivers_api.SerializableIoctl ioctl = new tbt_drivers_api.SerializableIoctl(m_adapter, tbt_drivers_api.ApplicationIoctlDefs.IOCTL_REMOVE_APPROVED_CONNECTION, 128);
            return ioctl.Run(inData);
        }

        /// <summary>
        /// Copies the four fields of one ACL entry. There is no null check, so a null entry in the
        /// driver's list would throw.
        /// </summary>
        protected ApprovedConnectionData ApprovedConnectionInfoToData(tbt_drivers_api_7_2.ApprovedConnectionInfo info)
        {
            ApprovedConnectionData data = new ApprovedConnectionData();
            data.uniqueID.Value = info.m_uniqueID;
            data.modelName.Value = info.m_modelName;
            data.vendorName.Value = info.m_vendorName;
            data.inPreBoot.Value = info.m_inPreBoot;

            return data;
        }

        /// <summary>
        /// Returns an empty list, never null, when the IOCTL fails, so a caller cannot tell a
        /// failure from an empty approved list. On success it holds one entry per
        /// ApprovedConnectionInfo, in the driver's order.
        /// </summary>
        public override List<ApprovedConnectionData> GetApprovedConnections()
        {
            List<ApprovedConnectionData> list = new List<ApprovedConnectionData>();
            tbt_drivers_api.IDriverApiData outData = new tbt_drivers_api_7_2.ApprovedConnectionsList();
            tbt_drivers_api.DeserializableIoctl ioctl = new tbt_drivers_api.DeserializableIoctl(m_adapter, tbt_drivers_api.ApplicationIoctlDefs.IOCTL_GET_APPROVED_CONNECTIONS_LIST, 1024);
            if (ioctl.Retrieve(ref outData))
            {
                foreach (tbt_drivers_api_7_2.ApprovedConnectionInfo info in ((tbt_drivers_api_7_2.ApprovedConnectionsList)outData).m_approvedConnections)
                {
                    list.Add(ApprovedConnectionInfoToData(info));
                }
            }

            return list;
        }

        /// <summary>
        /// Sends the route string, the skip-pre-checks flag and the whole image in one serialized
        /// message. Progress is read afterwards with GetFirmwareUpdateStatus.
        /// </summary>
        public override bool StartFirmwareUpdate(RouteString routeString, bool skipPreChecks, byte[] image)
        {
            tbt_drivers_api_7_2.FirmwareUpdateInfo inData = new tbt_drivers_api_7_2.FirmwareUpdateInfo();
            inData.m_routeString = routeString.Value;
            inData.m_skipPreChecks = skipPreChecks;
            inData.m_image = image;

            // Increment the default message size by the route string length + image length
            // Note: 128 is just extra padding.
            int messageSize = routeString.Value.Length + image.Length + 128;

            // Worked size: a route string Value of length 8 and a 65536-byte image give 8 + 65536
            // + 128 = 65672. A null image throws NullReferenceException when its length is read
            // above.
            tbt_drivers_api.SerializableIoctl ioctl = new tbt_drivers_api.SerializableIoctl(m_adapter, tbt_drivers_api.ApplicationIoctlDefs.IOCTL_UPDATE_FIRMWARE, messageSize);
            return ioctl.Run(inData);
        }

        /// <summary>
        /// Queries update progress for one route string. On success it copies the state, bytes
        /// written and image length into a FirmwareUpdateStatus; on failure it returns null.
        /// </summary>
        public override FirmwareUpdateStatus GetFirmwareUpdateStatus(RouteString routeString)
        {
            tbt_drivers_api.DeserializableSerializableIoctl deserializer = new tbt_drivers_api.DeserializableSerializableIoctl(m_adapter, tbt_drivers_api.ApplicationIoctlDefs.IOCTL_QUERY_UPDATE_FIRMWARE_STATUS, 256, 256);
            tbt_drivers_api_7_2.FirmwareUpdateStatusInput inData = new tbt_drivers_api_7_2.FirmwareUpdateStatusInput();
            inData.m_routeString = routeString.Value;
            tbt_drivers_api.IDriverApiData outData = new tbt_drivers_api_7_2.FirmwareUpdateStatusOutput();
            if (!deserializer.Retrieve(inData, ref outData))
            {
                return null;
            }

            FirmwareUpdateStatus updateStatus = new FirmwareUpdateStatus();
            // The state is cast by number to FirmwareUpdateState, with no range check.
            updateStatus.state.Value = (FirmwareUpdateState)((tbt_drivers_api_7_2.FirmwareUpdateStatusOutput)outData).m_state;
            updateStatus.bytesWritten.Value = ((tbt_drivers_api_7_2.FirmwareUpdateStatusOutput)outData).m_bytesWritten;
            updateStatus.imageLength.Value = ((tbt_drivers_api_7_2.FirmwareUpdateStatusOutput)outData).m_imageLength;
            return updateStatus;
        }

        /// <summary>
        /// Reads length bytes from an I2C port at an offset on the router at routeString. Both
        /// helper size arguments are fixed at 256. Returns the reply's m_data, or null on failure.
        /// </summary>
        public override byte[] ReadI2C(RouteString routeString, uint port, uint offset, uint length)
        {
            tbt_drivers_api.DeserializableSerializableIoctl deserializer = new tbt_drivers_api.DeserializableSerializableIoctl(m_adapter, tbt_drivers_api.ApplicationIoctlDefs.IOCTL_READ_I2C, 256, 256);
            tbt_drivers_api_7_2.I2cAccessIoctlReadInputData inData = new tbt_drivers_api_7_2.I2cAccessIoctlReadInputData();
            inData.m_routeString = routeString.Value;
            inData.m_port = port;
            inData.m_offset = offset;
            inData.m_length = length;
            tbt_drivers_api.IDriverApiData outData = new tbt_drivers_api_7_2.I2cAccessIoctlReadOutputData();
            if (!deserializer.Retrieve(inData, ref outData))
            {
                return null;
            }

            return ((tbt_drivers_api_7_2.I2cAccessIoctlReadOutputData)outData).m_data;
        }

        public override bool WriteI2C(RouteString routeString, uint port, uint offset, byte[] data)
        {
            tbt_drivers_api_7_2.I2cAccessIoctlWriteInputData inData = new tbt_drivers_api_7_2.I2cAccessIoctlWriteInputData();
            inData.m_routeString = routeString.Value;
            inData.m_port = port;
            inData.m_offset = offset;
            inData.m_data = data;

            // Increment the default message size by the Route String length + data length
            // Note: 128 is just extra padding.
            int messageSize = routeString.Value.Length + data.Length + 128;

            // The size follows the same rule as StartFirmwareUpdate: a route length of 8 plus 16
            // data bytes plus 128 gives 152. A null data array throws before this call.
            tbt_drivers_api.SerializableIoctl ioctl = new tbt_drivers_api.SerializableIoctl(m_adapter, tbt_drivers_api.ApplicationIoctlDefs.IOCTL_WRITE_I2C, messageSize);
            return ioctl.Run(inData);
        }

        //
        // MultiApplicationEvent APIs
        //

        public override bool ConnectMultiApplicationEvent(ref ulong uniqueId)
        {
            // Multi-application events are not available at this level. Connect reports false and
            // leaves uniqueId as given.
            return false;
        }

        /// <summary>
        /// Does nothing for any uniqueId.
        /// </summary>
        public override void DisconnectMultiApplicationEvent(ulong uniqueId)
        {
        }

        public override DriverMultiApplicationEventData WaitForMultiApplicationEvent(ulong uniqueId)
        {
            // Always null, so a caller waiting for an event gets none.
            return null;
        }

        /// <summary>
        /// Splits text of the form major:minor at the first colon, parses both sides with
        /// int.Parse, and casts them to uint. For example, "3:20" gives major 3 and minor 20. A
        /// string without a colon makes IndexOf return -1, and Substring then throws
        /// ArgumentOutOfRangeException. Non-numeric parts make int.Parse throw FormatException. A
        /// negative part such as "-1" becomes 4294967295 after the cast.
        /// </summary>
        private NvmVersion NvmVersionStringToNvmVersion(string nvmVersionString)
        {
            NvmVersion nvmV = new NvmVersion();
            string versionMajorStr = nvmVersionString.Substring(0, nvmVersionString.IndexOf(":"));
            string versionMinorStr = nvmVersionString.Substring(nvmVersionString.IndexOf(":") + 1);

            nvmV.major.Value = (uint)int.Parse(versionMajorStr);
            nvmV.minor.Value = (uint)int.Parse(versionMinorStr);

            return nvmV;
        }

        /// <summary>
        /// A route string whose Value has length 1 is answered from the host controller's
        /// firmwareVersion. Any other route string is looked up among the topology endpoints only,
        /// not the host routers. The method returns null when no endpoint matches, when either
        /// query fails, or when the matching endpoint's nvmVersion is null. Each call issues a
        /// fresh IOCTL.
        /// </summary>
        public override NvmVersion GetRouterNvmVersion(RouteString routeString)
        {
            if (routeString.Value.Length == 1)
            {
                HostControllerInfo hostControllerInfo;

                hostControllerInfo = GetHostControllerInfo();
                if (hostControllerInfo == null)
                {
                    return null;
                }

                return NvmVersionStringToNvmVersion(hostControllerInfo.firmwareVersion.Value);
            }
            else
            {
                Topology topology = GetTopology();
                if (topology == null)
                {
                    return null;
                }

                foreach (EndPointNode endPointNode in topology.endPoints)
                {
                    // The first matching endpoint decides the result, and later endpoints are not
                    // checked.
                    if (endPointNode.routeString.Equals(routeString))
                    {
                        if (endPointNode.nvmVersion.Value == null)
                        {
                            return null;
                        }

                        return NvmVersionStringToNvmVersion(endPointNode.nvmVersion.Value);
                    }
                }
            }

            return null;
        }

        public override bool InterDomainConnectionControl(RouteString routeString, InterDomainConnectionControlActionTypes action)
        {
            // Returns false for every action, without contacting the driver.
            return false;
        }

        public override uint[] ReadOnBoardRetimerSideBandReg(RouteString routeString, uint retimerSmBusAddr, uint regOffset, uint length)
        {
            // Retimer sideband reads return null here, and sideband writes and HPD toggles below
            // return false. IsOnBoardRetimerAccessSupported reports false to match.
            return null;
        }

        public override bool WriteOnBoardRetimerSideBandReg(RouteString routeString, uint retimerSmBusAddr, uint regOffset, uint[] wrData)
        {
            return false;
        }

        public override bool ToggleHpdForRetimer(RouteString routeString, uint retimerSmBusAddr)
        {
            return false;
        }

        public override byte[] ReadNvmDrom(RouteString routeString, uint offset, uint length)
        {
            // DROM reads return null, matching IsUsb4DevicesDromReadSupported being false.
            return null;
        }

        /// <summary>
        /// All three capability flags are fixed at false for this level, in line with the stub
        /// methods around them.
        /// </summary>
        public override bool IsUsb4DevicesDromReadSupported { get { return false; } }
        public override bool IsOnBoardRetimerAccessSupported { get { return false; } }
        public override bool IsTwoStageFirmwareUpdateSupported { get { return false; } }

        public override bool WriteEndPointFirmware(RouteString routeString, byte[] image)
        {
            // Both two-stage update steps return false, consistent with
            // IsTwoStageFirmwareUpdateSupported. StartFirmwareUpdate is this level's update call.
            return false;
        }

        public override bool AuthenticateEndPointFirmware(RouteString routeString)
        {
            return false;
        }
    }
}
