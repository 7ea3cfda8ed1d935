using System;
using System.Collections.Generic;

namespace ThunderboltUwdProxy
{
    public class ThunderboltDriverProxy : IDriverApiProxy
    {
        // Interface GUID 
        public static readonly Guid ThunderboltDriverInterfaceGuid = new Guid("B101923A-E86E-4F98-B22F-84360F2EA5B7");

        protected TbtDeviceAdapter.IDeviceAdapter m_adapter;

        private IDriverApiProxy m_proxy = null;

        // Last supported major and minor API versions
        private const uint LastMajorApiVersion = 7;
        private const uint LastMinorApiVersion = 16;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="adapter"></param>
        public ThunderboltDriverProxy(TbtDeviceAdapter.IDeviceAdapter adapter)
        {
            m_adapter = adapter;
        }

        /// <summary>
        /// Get the device adapter.
        /// </summary>
        /// <returns>The device adapter given on construction.</returns>
        public TbtDeviceAdapter.IDeviceAdapter GetAdapter()
        {
            return m_adapter;
        }

        /// <summary>
        /// Get the correct proxy instance for driver api call.
        /// </summary>
        /// <returns>Proxy instance for the call. Null in case there is no such implementation for the current driver version.</returns>
        protected IDriverApiProxy GetProxy()
        {
            if (m_proxy != null) return m_proxy;

            ApiVersion driverApiVersion = ((IDriverApiProxy)new DriverApiProxy_7_0(m_adapter)).GetApiVersion();

            // Can't get driver api version
            if (driverApiVersion == null) return null;

            // Create proxy by driver version
            if (driverApiVersion.major == LastMajorApiVersion)
            {
                switch (driverApiVersion.minor)
                {
                    case 0:
                        m_proxy = new DriverApiProxy_7_0(m_adapter);
                        break;
                    case 1:
                        m_proxy = new DriverApiProxy_7_1(m_adapter);
                        break;
                    case 2:
                        m_proxy = new DriverApiProxy_7_2(m_adapter);
                        break;
                    case 3:
                        m_proxy = new DriverApiProxy_7_3(m_adapter);
                        break;
                    case 4:
                        m_proxy = new DriverApiProxy_7_4(m_adapter);
                        break;
                    case 5:
                        m_proxy = new DriverApiProxy_7_5(m_adapter);
                        break;
                    case 6:
                        m_proxy = new DriverApiProxy_7_6(m_adapter);
                        break;
                    case 7:
                        m_proxy = new DriverApiProxy_7_7(m_adapter);
                        break;
                    case 8:
                        m_proxy = new DriverApiProxy_7_8(m_adapter);
                        break;
                    case 9:
                        m_proxy = new DriverApiProxy_7_9(m_adapter);
                        break;
                    case 10:
                    case 11:
                        m_proxy = new DriverApiProxy_7_10(m_adapter);
                        break;
                    case 12:
                        m_proxy = new DriverApiProxy_7_12(m_adapter);
                        break;
                    case 13:
                        m_proxy = new DriverApiProxy_7_13(m_adapter);
                        break;
                    case 14:
                        m_proxy = new DriverApiProxy_7_14(m_adapter);
                        break;
                    case 15:
                        m_proxy = new DriverApiProxy_7_15(m_adapter);
                        break;
                    case 16:
                    default:
                        m_proxy = new DriverApiProxy_7_16(m_adapter);
                        break;
                }
            }
            else
            {
                return null;
            }

            return m_proxy;
        }

        #region Common interface API
        public SupportedApiVersions GetSupportedApiVersions()
        {
            return new SupportedApiVersions() { low = new ApiVersion { major=LastMajorApiVersion, minor=0 }, 
                                                high = new ApiVersion { major=LastMajorApiVersion, minor=LastMinorApiVersion } };
        }

        public ApiVersion GetApiVersion()
        {
            if(GetProxy() != null)
            {
                return GetProxy().GetApiVersion();
            }

            return null;
        }

        /// <summary>
        /// Get host controller information
        /// </summary>
        /// <returns>HostControllerInfo object. Null in case of failure</returns>
        public HostControllerInfo GetHostControllerInfo()
        {
            if(GetProxy() != null)
            {
                return GetProxy().GetHostControllerInfo();
            }

            return null;
        }

        /// <summary>
        /// Get external GPU power resource.
        /// </summary>
        /// <param name="uniqueId">Output unique ID for power resource handling</param>
        /// <returns>Return GetRtd3PowerResource Control call result.</returns>
        public bool GetRtd3PowerResource(ref UInt64 uniqueId)
        {
            var proxy = GetProxy();
            return proxy != null && proxy.GetRtd3PowerResource(ref uniqueId);
        }

        /// <summary>
        /// Return the power resource
        /// </summary>
        /// <param name="uniqueId">Unique ID that was given in GetRtd3PowerResource control call.</param>
        /// <returns>Return ReturnRtd3PowerResource Control call result.</returns>
        public bool ReturnRtd3PowerResource(UInt64 uniqueId)
        {
            var proxy = GetProxy();
            return proxy != null && proxy.ReturnRtd3PowerResource(uniqueId);
        }

        /// <summary>
        /// Run a power cycle
        /// </summary>                
        /// <returns>Return RunPowerCycle Control call result.</returns>
        public bool RunPowerCycle()
        {
            var proxy = GetProxy();
            return proxy != null && proxy.RunPowerCycle();
        }

        /// <summary>
        /// Read NVM at specified offset.
        /// </summary>
        /// <param name="routeString">The device route string.</param>
        /// <param name="offset">NVM read offset.</param>
        /// <param name="length">Read length.</param>
        /// <returns>Array of bytes with the requested NVM area.</returns>
        public byte[] ReadNvm(RouteString routeString, UInt32 offset, UInt32 length)
        {
            var proxy = GetProxy();
            if (proxy != null)
            {
                return proxy.ReadNvm(routeString, offset, length);
            }

            return null;
        }

        /// <summary>
        /// Get the driver topology data.
        /// </summary>
        /// <returns>Topology object reference.</returns>
        public Topology GetTopology()
        {
            var proxy = GetProxy();
            if (proxy != null)
            {
                return proxy.GetTopology();
            }

            return null;
        }

        /// <summary>
        /// Acquire Events queue
        /// </summary>
        /// <param name="uniqueId">Unique ID of the queue consumer, used later, when we release the queue</param>
        /// <returns>True in success, false otherwise</returns>
        public bool AcquireEventsQueue(ref UInt32 uniqueId)
        {
            var proxy = GetProxy();
            return proxy != null && proxy.AcquireEventsQueue(ref uniqueId);
        }

        /// <summary>
        /// Release events queue
        /// </summary>
        /// <param name="uniqueId">Unique ID of the queue consumer given in AcquireEventsQueue.</param>
        /// <returns>True in success, false otherwise</returns>
        public bool ReleaseEventsQueue(UInt32 uniqueId)
        {
            var proxy = GetProxy();
            return proxy != null && proxy.ReleaseEventsQueue(uniqueId);
        }

        /// <summary>
        /// Wait for driver event.
        /// </summary>
        /// <param name="uniqueId">The unique influency id of the consumer.</param>
        /// <returns>DriverEventInfo object if the call succeeds, null otherwise.</returns>
        public DriverEventInfo WaitForDriverEvent(UInt32 uniqueId)
        {
            DriverEventInfo eventInfo = null;

            var proxy = GetProxy();
            if (proxy != null)
            {
                return proxy.WaitForDriverEvent(uniqueId);
            }

            return eventInfo;
        }

        /// <summary>
        ///  Retrieve driver event data.
        /// </summary>
        /// <param name="uniqueId">The unique influency id of the consumer.</param>
        /// <param name="length">The event data length.</param>
        /// <returns>DriverEventData object if the call succeeds, null otherwise.</returns>
        public DriverEventData RetrieveDriverEvent(UInt32 uniqueId, UInt64 length)
        {
            DriverEventData eventData = null;

            var proxy = GetProxy();
            if (proxy != null)
            {
                return proxy.RetrieveDriverEvent(uniqueId, length);
            }

            return eventData;
        }

        /// <summary>
        /// Wait for event and retrieve the event data on complete.
        /// </summary>
        /// <param name="uniqueId">The unique id of the consumer.</param>
        /// <returns>DriverEventData object if the call succeeds, null otherwise.</returns>
        public DriverEventData WaitAndRetrieveDriverEvent(UInt32 uniqueId)
        {
            DriverEventData eventData = null;
            var proxy = GetProxy();

            // Can't get proxy
            if (proxy == null)
                return eventData;

            var eventInfo = proxy.WaitForDriverEvent(uniqueId);

            // Can't get event info
            if (eventInfo == null)
                return eventData;

            return proxy.RetrieveDriverEvent(uniqueId, (UInt64)eventInfo.eventLength.Value);
        }

        /// <summary>
        /// Configure connection of a PCI end point.
        /// </summary>
        /// <param name="routeString">Route of an end point.</param>
        /// <param name="uniqueID">Unique ID of the end point.</param>
        /// <param name="ConnectionID">connection ID of a pair of devices exchanging information together when approval is required.</param>
        /// <param name="approvalType">Approval type for the end point; rejected, approved, approved and added to pre-boot ACL )only for PCI endpoints).</param>
        /// <returns>True if succeeded, false otherwise.</returns>
        public bool ConfigPciEndPointConnection(RouteString routeString, UniqueId uniqueID, byte ConnectionID, EndPointNodeApprovalTypes approvalType)
        {
            var proxy = GetProxy();
            return proxy != null && proxy.ConfigPciEndPointConnection(routeString, uniqueID, ConnectionID, approvalType);
        }

        /// <summary>
        /// Remove a (PCI) endpoint from the approved list (ACL).
        /// </summary>
        /// <param name="uniqueID">The unique ID of the endpoint</param>
        /// <returns>True if succeeded, false otherwise.</returns>
        public bool RemoveApprovedEndPointFromAcl(UniqueId uniqueID)
        {
            var proxy = GetProxy();
            return proxy != null && proxy.RemoveApprovedEndPointFromAcl(uniqueID);
        }

        /// <summary>
        /// Get approved devices.
        /// </summary>
        /// <returns>List of approved connections</returns>
        public List<ApprovedConnectionData> GetApprovedConnections()
        {
            var proxy = GetProxy();
            if (proxy != null)
            {
                return proxy.GetApprovedConnections();
            }

            return null;
        }

        /// <summary>
        /// Start firmware update of a device.
        /// </summary>
        /// <param name="routeString">Device route string.</param>
        /// <param name="skipPreChecks">Should firmware update perform precheck of image or not.</param>
        /// <param name="image">The image.</param>
        /// <returns>TRUE - success , FALSE otherwise.</returns>
        public bool StartFirmwareUpdate(RouteString routeString, bool skipPreChecks, byte[] image)
        {
            var proxy = GetProxy();
            return proxy != null && proxy.StartFirmwareUpdate(routeString, skipPreChecks, image);
        }

        /// <summary>
        /// Get firmware update status.
        /// </summary>
        /// <param name="routeString">Device route string.</param>
        /// <returns>FirmwareUpdateStatus object with device firmware update status.</returns>
        public FirmwareUpdateStatus GetFirmwareUpdateStatus(RouteString routeString)
        {
            var proxy = GetProxy();
            if (proxy != null)
            {
                return proxy.GetFirmwareUpdateStatus(routeString);
            }

            return null;
        }

        /// <summary>
        /// Read I2C.
        /// </summary>
        /// <param name="routeString">Host Router route string to retrieve NVM from.</param>
        /// <param name="port">Port number.</param>
        /// <param name="offset">I2C read offset.</param>
        /// <param name="length">Read length.</param>
        /// <returns>Array of bytes with the requested NVM area.</returns>
        public byte[] ReadI2C(RouteString routeString, UInt32 port, UInt32 offset, UInt32 length)
        {
            var proxy = GetProxy();
            if (proxy != null)
            {
                return proxy.ReadI2C(routeString, port, offset, length);
            }

            return null;
        }

        /// <summary>
        /// Write I2C.
        /// </summary>
        /// <param name="routeString">Host Router route string to retrieve NVM from.</param>
        /// <param name="port">Port number.</param>
        /// <param name="offset">I2C write offset.</param>
        /// <param name="data">Data to write.</param>
        /// <returns>True if succeeded, false otherwise.</returns>
        public bool WriteI2C(RouteString routeString, UInt32 port, UInt32 offset, byte[] data)
        {
            var proxy = GetProxy();
            return proxy != null && proxy.WriteI2C(routeString, port, offset, data);
        }

        /// <summary>
        /// Connect driver to multi application event mechanism.
        /// </summary>
        /// <param name="uniqueId">Unique ID for future usage.</param>
        /// <returns>True if success, False otherwise.</returns>
        public bool ConnectMultiApplicationEvent(ref UInt64 uniqueId)
        {
            var proxy = GetProxy();
            return proxy != null && proxy.ConnectMultiApplicationEvent(ref uniqueId);
        }

        /// <summary>
        /// Disconnect driver from multi application event mechanism.
        /// </summary>
        /// <param name="uniqueId">Unique ID for future usage.</param>
        public void DisconnectMultiApplicationEvent(UInt64 uniqueId)
        {
            var proxy = GetProxy();
            if (proxy != null)
            {
                proxy.DisconnectMultiApplicationEvent(uniqueId);
            }
        }

        /// <summary>
        /// Wait for driver to signal a multi application event.
        /// </summary>
        /// <param name="uniqueId">Unique ID retrieved from ConnectMultiApplicationEvent call.</param>
        /// <returns>DriverMultiApplicationEventData of the requested event.</returns>
        public DriverMultiApplicationEventData WaitForMultiApplicationEvent(UInt64 uniqueId)
        {
            var proxy = GetProxy();
            if (proxy != null)
            {
                return proxy.WaitForMultiApplicationEvent(uniqueId);
            }

            return null;
        }

        /// <summary>
        /// Updates driver's topology manager about the currtnt topology.
        /// </summary>
        /// <returns>True if succeeded, false otherwise.</returns>
        public bool Snapshot()
        {
            var proxy = GetProxy();
            return proxy != null && proxy.Snapshot();
        }

        /// <summary>
        /// Get control device symbolic link.
        /// </summary>
        /// <returns>Control device symbolic link on successful operation, null otherwise.</returns>
        public virtual string GetControlDeviceSymbolicLink()
        {
            var proxy = GetProxy();
            if (proxy != null)
            {
                return proxy.GetControlDeviceSymbolicLink();
            }

            return null;
        }

        /// <summary>
        /// Get router's NVM image version.
        /// </summary>
        /// <param name="routeString">RouteString object of the router.</param>
        /// <returns>NVM image version.</returns>
        public NvmVersion GetRouterNvmVersion(RouteString routeString)
        {
            var proxy = GetProxy();
            if (proxy != null)
            {
                return proxy.GetRouterNvmVersion(routeString);
            }

            return null;
        }

        /// <summary>
        /// Control the inter domain connection created with localHostRouterUniqueId and remoteHostRouterUniqueId.
        /// Control action can be Disconnect / Reconnect.
        /// </summary>
        /// <param name="routeString">The device route string.</param>
        /// <param name="action">Disconnect/Reconnect.</param>
        /// <returns>True of call succeeds, false otherwise</returns>
        public bool InterDomainConnectionControl(RouteString routeString, InterDomainConnectionControlActionTypes action)
        {
            var proxy = GetProxy();
            return proxy != null && proxy.InterDomainConnectionControl(routeString, action);   
        }

        /// <summary>
        /// Reads On-Board Retimer(s) sideband registers provided the regOffset and length.
        /// </summary>
        /// <param name="routeString">Host Router route string</param>
        /// <param name="retimerSmBusAddr">SMBUS address of retimer chip</param>
        /// <param name="regOffset">OnBoard Retimer register to begin reading from</param>
        /// <param name="length">Size of data to read</param>
        /// <returns>Uint Array of OnBoard Retimer Register(s)</returns>
        public UInt32[] ReadOnBoardRetimerSideBandReg(RouteString routeString, UInt32 retimerSmBusAddr, UInt32 regOffset, UInt32 length)
        {
            var proxy = GetProxy();
            if (proxy != null)
            {
                return proxy.ReadOnBoardRetimerSideBandReg(routeString, retimerSmBusAddr, regOffset, length);
            }

            return null;
        }

        /// <summary>
        /// Writes to On-Board Retimer(s) sideband registers at the given offset
        /// </summary>
        /// <param name="routeString">Host Router route string</param>
        /// <param name="retimerSmBusAddr">SMBUS address of retimer chip</param>
        /// <param name="regOffset">OnBoard Retimer register to begin writing to</param>
        /// <param name="wrData">Data to be written to the OnBoard Retimer. First entry in this array should not be the OnBoard Retimer control register</param>
        /// <returns>True if succeeded, false otherwise.</returns>
        public bool WriteOnBoardRetimerSideBandReg(RouteString routeString, UInt32 retimerSmBusAddr, UInt32 regOffset, UInt32[] wrData)
        {
            var proxy = GetProxy();
            return proxy != null && proxy.WriteOnBoardRetimerSideBandReg(routeString, retimerSmBusAddr, regOffset, wrData);
        }

        /// <summary>
        /// Performs an HPD Low-High-Low signal refresh for the On-Board Retimer. A single HPD pulse should be triggered only after both Control register accesses (read and write) complete
        /// </summary>
        /// <param name="routeString">Retimer's host router route string</param>
        /// <param name="retimerSmBusAddr">SMBUS address of retimer chip</param>
        /// <returns>True if succeeded, false otherwise.</returns>
        public bool ToggleHpdForRetimer(RouteString routeString, UInt32 retimerSmBusAddr)
        {
            var proxy = GetProxy();
            return proxy != null && proxy.ToggleHpdForRetimer(routeString, retimerSmBusAddr);
        }

        /// <summary>
        /// Supports On-Board Retimer(s)
        /// </summary>
        public bool IsOnBoardRetimerAccessSupported
        {
            get
            {
                var proxy = GetProxy();
                return proxy != null && proxy.IsOnBoardRetimerAccessSupported;
            }
        }

        /// <summary>
        /// Reads Nvm Drom data of the chip associated with the route string specified at the given offset
        /// </summary>
        /// <param name="routeString">Chip's host router route string.</param>
        /// <param name="offset">The address offset of the Dom.</param>
        /// <param name="length">The length of dorm needed to read.</param>
        /// <returns>Array of bytes containing valid length of requested nvmDromData from offset specified</returns>
        public byte[] ReadNvmDrom(RouteString routeString, UInt32 offset, UInt32 length)
        {
            var proxy = GetProxy();
            if (proxy != null)
            {
                return proxy.ReadNvmDrom(routeString, offset, length);
            }

            return null;
        }

        /// <summary>
        /// Indicates whether reading NVM DROM of USB4 devices is supported or not.
        /// </summary>
        public bool IsUsb4DevicesDromReadSupported 
        {
            get
            {
                var proxy = GetProxy();
                return proxy != null && proxy.IsUsb4DevicesDromReadSupported;
            }
        }

        /// <summary>
        /// Indicates whether the two stage firmware update sequence is supported or not:
        /// Carrying out of prechecks on firmware image,
        /// Write the firmware image to the router, authenticate it and finally, power cycle the router.
        /// </summary>
        public bool IsTwoStageFirmwareUpdateSupported
        {
            get
            {
                var proxy = GetProxy();
                return proxy != null && proxy.IsTwoStageFirmwareUpdateSupported;
            }
        }

        /// <summary>
        /// Writes a Thunderbolt device firmware to the NVM.
        /// </summary>
        /// <param name="routeString">The firmware of the device router route string.</param>
        /// <param name="image">Pointer to the firmware data.</param>
        /// <returns>Returns true if the operation succeeds, otherwise false.</returns>
        public bool WriteEndPointFirmware(RouteString routeString, byte[] image)
        {
            var proxy = GetProxy();
            return proxy != null && proxy.WriteEndPointFirmware(routeString, image);
        }

        /// <summary>
        /// Authenticates a Thunderbolt device firmware.
        /// </summary>
        /// <param name="routeString">The device firmware router route string.</param>
        /// <returns>Returns true if the operation succeeds, otherwise false.</returns>
        public bool AuthenticateEndPointFirmware(RouteString routeString)
        {
            var proxy = GetProxy();
            return proxy != null && proxy.AuthenticateEndPointFirmware(routeString);
        }

        #endregion
    }
}
