/*
 * Contract implemented by ThunderboltDriverProxy, which forwards each call to a DriverApiProxy_7_x
 * chosen from the driver's reported minor version, and returns null or false when none can be
 * chosen. Some members work in groups that share an ID. AcquireEventsQueue hands out the 32-bit ID
 * used by WaitForDriverEvent, RetrieveDriverEvent and ReleaseEventsQueue.
 * ConnectMultiApplicationEvent hands out the 64-bit ID used by WaitForMultiApplicationEvent and
 * DisconnectMultiApplicationEvent.
 */
using System;
using System.Collections.Generic;

namespace ThunderboltUwdProxy
{
    public interface IDriverApiProxy
    {
        ApiVersion GetApiVersion();

        HostControllerInfo GetHostControllerInfo();

        bool Snapshot();

        string GetControlDeviceSymbolicLink();

        /// <summary>
        /// The ID written here is the one to pass to ReturnRtd3PowerResource.
        /// </summary>
        bool GetRtd3PowerResource(ref UInt64 uniqueId);

        bool ReturnRtd3PowerResource(UInt64 uniqueId);

        bool RunPowerCycle();

        byte[] ReadNvm(RouteString routeString, UInt32 offset, UInt32 length);

        Topology GetTopology();

        bool AcquireEventsQueue(ref UInt32 uniqueId);

        bool ReleaseEventsQueue(UInt32 uniqueId);

        DriverEventInfo WaitForDriverEvent(UInt32 uniqueId);

        /// <summary>
        /// WaitAndRetrieveDriverEvent passes as length the eventLength from the preceding
        /// WaitForDriverEvent on the same ID.
        /// </summary>
        DriverEventData RetrieveDriverEvent(UInt32 uniqueId, UInt64 length);

        bool ConfigPciEndPointConnection(RouteString routeString, UniqueId uniqueID, byte ConnectionID, EndPointNodeApprovalTypes approvalType);

        bool RemoveApprovedEndPointFromAcl(UniqueId uniqueID);

        List<ApprovedConnectionData> GetApprovedConnections();

        bool StartFirmwareUpdate(RouteString routeString, bool skipPreChecks, byte[] image);

        FirmwareUpdateStatus GetFirmwareUpdateStatus(RouteString routeString);

        byte[] ReadI2C(RouteString routeString, UInt32 port, UInt32 offset, UInt32 length);

        bool WriteI2C(RouteString routeString, UInt32 port, UInt32 offset, byte[] data);

        bool ConnectMultiApplicationEvent(ref UInt64 uniqueId);

        void DisconnectMultiApplicationEvent(UInt64 uniqueId);

        DriverMultiApplicationEventData WaitForMultiApplicationEvent(UInt64 uniqueId);

        NvmVersion GetRouterNvmVersion(RouteString routeString);

        bool InterDomainConnectionControl(RouteString routeString, InterDomainConnectionControlActionTypes action);

        UInt32[] ReadOnBoardRetimerSideBandReg(RouteString routeString, UInt32 retimerSmBusAddr, UInt32 regOffset, UInt32 length);

        bool WriteOnBoardRetimerSideBandReg(RouteString routeString, UInt32 retimerSmBusAddr, UInt32 regOffset, UInt32[] wrData);

        bool ToggleHpdForRetimer(RouteString routeString, UInt32 retimerSmBusAddr);

        bool IsOnBoardRetimerAccessSupported { get; }

        byte[] ReadNvmDrom(RouteString routeString, UInt32 offset, UInt32 length);

        bool IsUsb4DevicesDromReadSupported { get; }

        bool IsTwoStageFirmwareUpdateSupported { get; }

        bool WriteEndPointFirmware(RouteString routeString, byte[] image);

        bool AuthenticateEndPointFirmware(RouteString routeString);
    }
}
