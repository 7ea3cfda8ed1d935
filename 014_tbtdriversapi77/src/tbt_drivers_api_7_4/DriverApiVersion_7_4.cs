/*
 * Defines the data records exchanged with the driver at API version 7.4 and the rules for reading
 * and writing them in binary form. Each record derives from IDriverApiData and passes a data
 * version to the base constructor. It then reads or writes its fields one at a time through
 * DriverApiInputStream or DriverApiOutputStream, so the order of calls in each method is the order
 * on the stream. Inbound records such as DriverEvent and TopologyInfo create nested records and
 * call their Deserialize, while outbound requests such as ApprovePciDeviceConnectionData append
 * fields in _Serialize. Within each chain the non-short-circuiting & runs every call, and any
 * single failure makes the result false.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using tbt_drivers_api;


namespace tbt_drivers_api_7_4
{
    /// <summary>
    /// Sequential layout with Pack = 1 makes the marshaller place the inherited instance fields
    /// with no padding between them, so Marshal.SizeOf and Convert see the packed size. The two
    /// static version constants are not part of the marshalled layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class DriverApiVersion_7_4 : DriverApiVersion
    {
        public static UInt32 MAJOR_API_VERSION = 7;
        public static UInt32 MINOR_API_VERSION = 4;

        public bool IsCompatible()
        {
            // Both parts must match exactly: major 7 with minor 5, or major 8 with minor 4,
            // returns false, because no range or newer minor is accepted.
            if (major == MAJOR_API_VERSION && minor == MINOR_API_VERSION)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Converts between raw bytes and marshalled objects of type T by staging them in a block of
    /// unmanaged memory exactly Marshal.SizeOf&lt;T&gt;() bytes long.
    /// </summary>
    public static class Convert
    {
        public static T ByteArrayToStructure<T>(byte[] arr)
        {
            // Only the first size bytes of arr are used and any extra bytes are ignored. An array
            // shorter than size makes Marshal.Copy throw before any object is built.
            int size = Marshal.SizeOf<T>();

            IntPtr ptr = Marshal.AllocHGlobal(size);
            // The finally block frees the unmanaged block even when the copy or PtrToStructure
            // throws.
            try
            {
                Marshal.Copy(arr, 0, ptr, size);

                return Marshal.PtrToStructure<T>(ptr);
            }
            finally
            {
                // Release the unmanaged memory.
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static byte[] StructureToByteArray<T>(T obj)
        {
            int size = Marshal.SizeOf<T>();

            byte[] arr = new byte[size];
            // The freshly allocated block holds no earlier structure, which is why StructureToPtr
            // below passes false for fDeleteOld. Asking it to free the old contents of
            // uninitialised memory would act on garbage pointers.
            IntPtr ptr = Marshal.AllocHGlobal(size);

            // Copy the struct to unmanaged memory.
            Marshal.StructureToPtr(obj, ptr, false);
            Marshal.Copy(ptr, arr, 0, size);

            // Release the unmanaged memory.
            Marshal.FreeHGlobal(ptr);
            return arr;
        }
    }

    /// <summary>
    /// Description of the driver build and host controller, data version 3. It is filled only by
    /// _Deserialize, and its _Serialize reports failure.
    /// </summary>
    public class DeviceInfo : IDriverApiData
    {
        public DeviceInfo() : base(3) { }

        /// <summary>
        /// Bit values combine, so 0x3 means both options are set. Test a bit with a mask or HasFlag
        /// rather than with equality.
        /// </summary>
        [Flags]
        public enum DeviceInfoFlags
        {
            AutoConnectEnabled = 0x1,
            kernelDmaProtectionEnabled = 0x2
        }


        public string m_driverVersion;

        public string m_driverBuildTime;
        public string m_driverBuildDate;
        public string m_driverBuildGitHash;
        public string m_driverBuildConfiguration;
        public string m_driverBuildPlatform;

        public string m_hostControllerName;
        public UInt32 m_hostControllerDeviceId;
        public string m_busDeviceFunction;
        public UInt32 m_numberOfPorts;

        public UInt32 m_thunderboltGeneration;
        public bool m_inSafeMode;
        public bool m_hostRouterInfoValid;
        public string m_firmwareVersion;
        public UInt32 m_ProtocolVersion;

        public bool m_hostSupportsExternalGPU;
        public UInt32 m_RTD3State;
        public bool m_nativeEnabled;
        public bool m_preBootSupported;
        public UInt32 m_NumBootAcl;

        public UInt32 m_securityLevel;
        public UInt32 m_initializing;

        public UInt32 m_numOpenedDriverHandles;
        public UInt32 m_flags;

        public UInt32 m_reserved4;

        public string m_reservedStr1;
        public string m_reservedStr2;

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return false;
        }

        /// <summary>
        /// Each field is read through the Read overload that matches its declared type (string,
        /// UInt32 or bool), so changing a field's type or the order of these calls changes which
        /// bytes land in which field. Because &amp; evaluates every operand, later reads still run
        /// after one fails, which leaves some fields filled while the method returns false.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return inputStream.Read(ref m_driverVersion) &
             inputStream.Read(ref m_driverBuildTime) &
             inputStream.Read(ref m_driverBuildDate) &
             inputStream.Read(ref m_driverBuildGitHash) &
             inputStream.Read(ref m_driverBuildConfiguration) &
             inputStream.Read(ref m_driverBuildPlatform) &
             inputStream.Read(ref m_hostControllerName) &
             inputStream.Read(ref m_hostControllerDeviceId) &
             inputStream.Read(ref m_busDeviceFunction) &
             inputStream.Read(ref m_numberOfPorts) &
             inputStream.Read(ref m_thunderboltGeneration) &
             inputStream.Read(ref m_inSafeMode) &
             inputStream.Read(ref m_hostRouterInfoValid) &
             inputStream.Read(ref m_firmwareVersion) &
             inputStream.Read(ref m_ProtocolVersion) &
             inputStream.Read(ref m_hostSupportsExternalGPU) &
             inputStream.Read(ref m_RTD3State) &
             inputStream.Read(ref m_nativeEnabled) &
             inputStream.Read(ref m_preBootSupported) &
             inputStream.Read(ref m_NumBootAcl) &
             inputStream.Read(ref m_securityLevel) &
             inputStream.Read(ref m_initializing) &
             inputStream.Read(ref m_numOpenedDriverHandles) &
             inputStream.Read(ref m_flags) &
             inputStream.Read(ref m_reserved4) &
             inputStream.Read(ref m_reservedStr1) &
             inputStream.Read(ref m_reservedStr2);
        }

    }

    /// <summary>
    /// Common prefix of every topology record: the route string as a byte vector, then the node
    /// type. The subclass supplies the data version: HostRouterInfo and EndPointInfo pass 5, and
    /// InterDomainConnectionInfo passes 4.
    /// </summary>
    public class TopologyNodeInfo : IDriverApiData
    {
        public TopologyNodeInfo(UInt32 dataVersion) : base(dataVersion) { }

        public UInt32 m_nodeType;
        public byte[] m_routeString;

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            // The route string comes before the node type. Subclasses call this first so that
            // their own fields follow the prefix.
            return inputStream.ReadByteVector(ref m_routeString) &
                        inputStream.Read(ref m_nodeType);
        }
    }

    /// <summary>
    /// Host router node at data version 5: the shared route string and node type, then router
    /// capabilities, security level and NVM version.
    /// </summary>
    public class HostRouterInfo : TopologyNodeInfo
    {
        public HostRouterInfo() : base(5) { }

        public string m_deviceId;

        public bool m_hostSupportsExternalGPU;
        public bool m_RTD3Capable;
        public bool m_nativeEnabled;
        /// <summary>
        /// Several fields that are UInt32 in DeviceInfo are byte here, such as the protocol version
        /// and boot ACL count. The field type picks the Read overload, so these widths must match
        /// what the stream carries.
        /// </summary>
        public byte m_preBootSupported;
        public byte m_ProtocolVersion;

        public byte m_NumBootAcl;
        public UInt32 m_securityLevel;
        public byte m_NvmMajorVersion;
        public byte m_NvmMinorVersion;
        public bool m_AllowOnly1stDepthUsbDevice;

        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;

        public string m_reservedStr1;
        public string m_reservedStr2;

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            // base._Deserialize runs first so that the route string and node type are consumed
            // before the router fields.
            return base._Deserialize(inputStream) &
                        inputStream.Read(ref m_deviceId) &
                        inputStream.Read(ref m_hostSupportsExternalGPU) &
                        inputStream.Read(ref m_RTD3Capable) &
                        inputStream.Read(ref m_nativeEnabled) &
                        inputStream.Read(ref m_preBootSupported) &
                        inputStream.Read(ref m_ProtocolVersion) &
                        inputStream.Read(ref m_NumBootAcl) &
                        inputStream.Read(ref m_securityLevel) &
                        inputStream.Read(ref m_NvmMajorVersion) &
                        inputStream.Read(ref m_NvmMinorVersion) &
                        inputStream.Read(ref m_AllowOnly1stDepthUsbDevice) &
                        inputStream.Read(ref m_reserved1) &
                        inputStream.Read(ref m_reserved2) &
                        inputStream.Read(ref m_reserved3) &
                        inputStream.Read(ref m_reserved4) &
                        inputStream.Read(ref m_reservedStr1) &
                        inputStream.Read(ref m_reservedStr2);
        }
    }

    /// <summary>
    /// Connected device node at data version 5. It is also the payload of the six device events
    /// handled in DriverEvent.
    /// </summary>
    public class EndPointInfo : TopologyNodeInfo
    {
        public EndPointInfo() : base(5) { }

        /// <summary>
        /// Names for the values of m_state, which stays a raw UInt32. For example, (State)4 gives
        /// Tunneled, and values above 7 have no name.
        /// </summary>
        public enum State
        {
            Connected = 0,
            UpstreamNotTunneled = 1,
            WaitingForUserApproval = 2,
            Tunneling = 3,
            Tunneled = 4,
            Rejected = 5,
            UpdatingFirmware = 6,
            Error = 7,
        }

        public string m_modelName;
        public string m_vendorName;
        public bool m_DeviceCertifiedForWindows;

        public bool m_LinkAggregated;
        public bool m_FirstDepthDevice;
        public bool m_LaneSpeed20G;
        public byte[] m_uniqueID;

        public byte m_ConnectionID;
        public bool m_Approved;
        public bool m_Rejected;
        public bool m_Boot;
        public byte m_DeviceRejectionReason;

        /// <summary>
        /// These two-byte fields use the UInt16 overload of Read, while m_ConnectionID and the
        /// controller counts use the byte overload.
        /// </summary>
        public UInt16 m_vendorId;
        public UInt16 m_modelId;
        public byte m_controllerNum;
        public byte m_numOfControllers;
        public bool m_RTD3Supported;

        public bool m_externalGpu;
        public string m_deviceId;
        public string m_nvmVersion;
        public UInt32 m_state;
        public UInt32 m_isInAcl;

        public UInt32 m_devicePower;
        public UInt32 m_securityLevel;
        public bool m_isUpdatable;

        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;

        public string m_reservedStr1;
        public string m_reservedStr2;

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            // After the base prefix, fields are read in declaration order. The uniqueID byte
            // vector sits between the link flags and the connection id, and m_state arrives as a
            // raw UInt32.
            return base._Deserialize(inputStream) &
                        inputStream.Read(ref m_modelName) &
                        inputStream.Read(ref m_vendorName) &
                        inputStream.Read(ref m_DeviceCertifiedForWindows) &

                        inputStream.Read(ref m_LinkAggregated) &
                        inputStream.Read(ref m_FirstDepthDevice) &
                        inputStream.Read(ref m_LaneSpeed20G) &
                        inputStream.ReadByteVector(ref m_uniqueID) &

                        inputStream.Read(ref m_ConnectionID) &
                        inputStream.Read(ref m_Approved) &
                        inputStream.Read(ref m_Rejected) &
                        inputStream.Read(ref m_Boot) &
                        inputStream.Read(ref m_DeviceRejectionReason) &

                        inputStream.Read(ref m_vendorId) &
                        inputStream.Read(ref m_modelId) &
                        inputStream.Read(ref m_controllerNum) &
                        inputStream.Read(ref m_numOfControllers) &
                        inputStream.Read(ref m_RTD3Supported) &

                        inputStream.Read(ref m_externalGpu) &
                        inputStream.Read(ref m_deviceId) &
                        inputStream.Read(ref m_nvmVersion) &
                        inputStream.Read(ref m_state) &
                        inputStream.Read(ref m_isInAcl) &

                        inputStream.Read(ref m_devicePower) &
                        inputStream.Read(ref m_securityLevel) &
                        inputStream.Read(ref m_isUpdatable) &

                        inputStream.Read(ref m_reserved1) &
                        inputStream.Read(ref m_reserved2) &
                        inputStream.Read(ref m_reserved3) &
                        inputStream.Read(ref m_reserved4) &

                        inputStream.Read(ref m_reservedStr1) &
                        inputStream.Read(ref m_reservedStr2);
        }
    }

    /// <summary>
    /// Host-to-host connection node at data version 4. It is the payload of the
    /// InterDomainConnected and InterDomainDisconnected events.
    /// </summary>
    public class InterDomainConnectionInfo : TopologyNodeInfo
    {
        public InterDomainConnectionInfo() : base(4) { }

        /// <summary>
        /// Names for the raw m_state value, for example 4 is Connected. Values of 6 and above have
        /// no name.
        /// </summary>
        public enum State
        {
            Idle = 0,
            InHandshake = 1,
            LoggedOut = 2,
            Authenticating = 3,
            Connected = 4,
            Error = 5,
        }

        public bool m_approveRequired;

        public bool m_LinkAggregated;
        public bool m_LaneSpeed20G;
        public byte[] m_RemoteHostRouterUniqueID;
        public byte[] m_LocalHostRouterUniqueID;

        public byte[] m_LocalRouteString;
        public byte[] m_RemoteRouteString;

        public UInt32 m_state;
        public string m_remoteHostName;

        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;

        public string m_reservedStr1;
        public string m_reservedStr2;

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            // Four byte vectors come in a row: the remote then local unique IDs, then the local
            // then remote route strings. The two pairs run in opposite order, so swapping calls
            // here would silently exchange local and remote values.
            return base._Deserialize(inputStream) &
                        inputStream.Read(ref m_approveRequired) &

                        inputStream.Read(ref m_LinkAggregated) &
                        inputStream.Read(ref m_LaneSpeed20G) &
                        inputStream.ReadByteVector(ref m_RemoteHostRouterUniqueID) &
                        inputStream.ReadByteVector(ref m_LocalHostRouterUniqueID) &

                        inputStream.ReadByteVector(ref m_LocalRouteString) &
                        inputStream.ReadByteVector(ref m_RemoteRouteString) &

                        inputStream.Read(ref m_state) &
                        inputStream.Read(ref m_remoteHostName) &

                        inputStream.Read(ref m_reserved1) &
                        inputStream.Read(ref m_reserved2) &
                        inputStream.Read(ref m_reserved3) &
                        inputStream.Read(ref m_reserved4) &

                        inputStream.Read(ref m_reservedStr1) &
                        inputStream.Read(ref m_reservedStr2);
        }
    }

    /// <summary>
    /// Snapshot of the whole topology at data version 3: a reserved header followed by three
    /// counted lists of host routers, end points and inter-domain connections.
    /// </summary>
    public class TopologyInfo : IDriverApiData
    {
        public TopologyInfo() : base(3) {}


        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;

        public string m_reservedStr1;
        public string m_reservedStr2;

        public List<HostRouterInfo> m_hostRouters = new List<HostRouterInfo>();
        public List<EndPointInfo> m_endPoints = new List<EndPointInfo>();
        public List<InterDomainConnectionInfo> m_interDomainConnections = new List<InterDomainConnectionInfo>();

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            // The lists are cleared first, so deserializing into the same instance again replaces
            // the previous snapshot instead of appending to it.
            m_hostRouters.Clear();
            m_endPoints.Clear();
            m_interDomainConnections.Clear();

            bool success = inputStream.Read(ref m_reserved1) &
                         inputStream.Read(ref m_reserved2) &
                         inputStream.Read(ref m_reserved3) &
                         inputStream.Read(ref m_reserved4) &
                         inputStream.Read(ref m_reservedStr1) &
                         inputStream.Read(ref m_reservedStr2);


            // Each list is preceded by a UInt64 count. For counts 2, 0 and 1, the three loops
            // build two HostRouterInfo, no EndPointInfo and one InterDomainConnectionInfo.
            UInt64 i = 0;
            success &= inputStream.Read(ref i);
            for(UInt64 index=0; index<i; index++)
            {
                HostRouterInfo hostRouterInfo = new HostRouterInfo();
                // Elements go through the base Deserialize entry point, not _Deserialize, and are
                // added to the list even when that call fails. success only records the failure,
                // and reading continues with the next element.
                success &= hostRouterInfo.Deserialize(inputStream);
                m_hostRouters.Add(hostRouterInfo);
            }

            // Resetting to 0 before each count read means that a read which leaves i untouched
            // gives an empty list instead of reusing the previous list's count.
            i = 0;
            success &= inputStream.Read(ref i);
            for (UInt64 index = 0; index < i; index++)
            {
                EndPointInfo endPointInfo = new EndPointInfo();
                success &= endPointInfo.Deserialize(inputStream);
                m_endPoints.Add(endPointInfo);
            }

            i = 0;
            success &= inputStream.Read(ref i);
            for (UInt64 index = 0; index < i; index++)
            {
                InterDomainConnectionInfo interDomainConnectionInfo = new InterDomainConnectionInfo();
                success &= interDomainConnectionInfo.Deserialize(inputStream);
                m_interDomainConnections.Add(interDomainConnectionInfo);
            }

            return success;
        }
    }

    /// <summary>
    /// Result of a finished firmware update at data version 1, carried by the
    /// FirmwareUpdateComplete event. m_status is a raw UInt32 whose values are named by Status, for
    /// example 3 is AuthenticationFailed.
    /// </summary>
    public class FirmwareUpdateCompleteInfo : IDriverApiData
    {
        public enum Status
        {
            Successful = 0,
            ImagePrecheckFailed = 1,
            WriteToNvmFailed = 2,
            AuthenticationFailed = 3,
            PowerCycleFailed = 4
        }

        public FirmwareUpdateCompleteInfo() : base(1) { }

        public byte[] m_routeString;
        public UInt32 m_status;
        public UInt32 m_bytesWritten;
        public UInt32 m_imageLength;
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;

        public string m_reservedStr1;
        public string m_reservedStr2;

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            //not used in this version
            return false;
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return inputStream.ReadByteVector(ref m_routeString) &
                        inputStream.Read(ref m_status) &
                        inputStream.Read(ref m_bytesWritten) &
                        inputStream.Read(ref m_imageLength) &
                        inputStream.Read(ref m_reserved1) &
                        inputStream.Read(ref m_reserved2) &
                        inputStream.Read(ref m_reserved3) &
                        inputStream.Read(ref m_reserved4) &
                        inputStream.Read(ref m_reservedStr1) &
                        inputStream.Read(ref m_reservedStr2);
        }
    }

    /// <summary>
    /// Event notification at data version 4: a header with the event code and reserved fields, then
    /// a payload whose type depends on the code. After _Deserialize, at most one of the four
    /// payload fields is non-null.
    /// </summary>
    public class DriverEvent : IDriverApiData
    {
        public enum Event
        {
            Unknown = 0,
            TopologyChanged = 1,
            DeviceConnected = 2,
            ApproveDeviceRequired = 3,
            DeviceDisconncted = 4,
            DeviceTunneled = 5,
            InterDomainConnected = 6,
            InterDomainDisconnected = 7,
            FirmwareUpdateComplete = 8,
            DeviceSecurityLevelMismatch = 9,
            DeviceSL2ChallengeFailed = 10
        }

        public DriverEvent() : base(4) { }

        public Event m_event;

        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;

        public string m_reservedStr1;
        public string m_reservedStr2;

        public TopologyInfo m_topologyInfo;
        public EndPointInfo m_endPointInfo;
        public InterDomainConnectionInfo m_interDomainConnectionInfo;
        public FirmwareUpdateCompleteInfo m_firmwareUpdateCompleteInfo;

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            // All payloads are reset first, so a reused instance never keeps the payload of an
            // earlier event alongside the new one.
            m_topologyInfo = null;
            m_endPointInfo = null;
            m_interDomainConnectionInfo = null;
            m_firmwareUpdateCompleteInfo = null;

            UInt32 driverEvent = 0;
            bool success = inputStream.Read(ref driverEvent);
            // The cast accepts any UInt32, so an unnamed code such as 42 is kept in m_event and
            // later falls through to default.
            m_event = (Event)driverEvent;
            success &= inputStream.Read(ref m_reserved1) &
                     inputStream.Read(ref m_reserved2) &
                     inputStream.Read(ref m_reserved3) &
                     inputStream.Read(ref m_reserved4) &
                     inputStream.Read(ref m_reservedStr1) &
                     inputStream.Read(ref m_reservedStr2);


            // A header that did not read completely stops here, so no payload type is chosen from
            // a possibly wrong event code.
            if (!success)
            {
                return false;
            }
            else
            {
                switch (m_event)
                {
                    case Event.TopologyChanged:
                        m_topologyInfo = new TopologyInfo();
                        return m_topologyInfo.Deserialize(inputStream);

                    // Six device-related events share the EndPointInfo payload, and only m_event
                    // tells them apart.
                    case Event.DeviceConnected:
                    case Event.ApproveDeviceRequired:
                    case Event.DeviceDisconncted:
                    case Event.DeviceTunneled:
                    case Event.DeviceSecurityLevelMismatch:
                    case Event.DeviceSL2ChallengeFailed:
                        m_endPointInfo = new EndPointInfo();
                        return m_endPointInfo.Deserialize(inputStream);

                    case Event.InterDomainConnected:
                    case Event.InterDomainDisconnected:
                        m_interDomainConnectionInfo = new InterDomainConnectionInfo();
                        return m_interDomainConnectionInfo.Deserialize(inputStream);
                    case Event.FirmwareUpdateComplete:
                        m_firmwareUpdateCompleteInfo = new FirmwareUpdateCompleteInfo();
                        return m_firmwareUpdateCompleteInfo.Deserialize(inputStream);
                        
                    // Unknown (0) and any unnamed code return false with all four payload fields
                    // left null, and no payload bytes are consumed.
                    default:
                        return false;
                }
            }
        }
    }

    /// <summary>
    /// Base for outgoing per-device requests. _Serialize writes the m_type code as a UInt32 and
    /// then the route string, and derived classes append their own fields after that.
    /// </summary>
    public class DeviceApiData : IDriverApiData
    {
        public DeviceApiData(UInt32 version) : base(version) {}

        public enum Type
        {
            PciDeviceConnectionConfig = 0
        }

        public byte[] m_routeString;
        protected Type m_type; //certain type assigned to each derived class

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            // should not be called
            return false;
        }

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            // The type code goes first, so PciDeviceConnectionConfig is written as 0, and the
            // route string follows through WriteField.
            return outputStream.Write((UInt32)m_type) &
                    outputStream.WriteField(m_routeString);
        }

    }

    /// <summary>
    /// Approval or rejection of a PCI device connection at data version 3. The device is identified
    /// by route string, unique ID and connection id.
    /// </summary>
    public class ApprovePciDeviceConnectionData : DeviceApiData
    {
        public enum ApprovalTypes
        {
            Rejected = 0,
            ApprovedOnce = 1,
            ApprovedAlways = 2,
            ApprovedAlwaysAddToPreBoot = 3
        }

        public ApprovePciDeviceConnectionData() : base(3)
        {
            // This is assigned after the base constructor returns. Its value equals the enum
            // default of 0, so the written type code is 0.
            m_type = Type.PciDeviceConnectionConfig;
        }

        public byte[] m_uniqueID;
        public byte m_ConnectionID;
        /// <summary>
        /// Written as a UInt32, so ApprovedAlwaysAddToPreBoot goes out as 3.
        /// </summary>
        public ApprovalTypes m_approvalType;

        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        /// <summary>
        /// Non-null defaults mean the reserved strings are written with a value even when the
        /// caller never sets them.
        /// </summary>
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            // Order on the stream: the type code and route string from the base, then the unique
            // ID, connection id, approval type and reserved trailer.
            return base._Serialize(outputStream) &
                        outputStream.WriteField(m_uniqueID) &
                        outputStream.Write(m_ConnectionID) &
                        outputStream.Write((UInt32)m_approvalType) &
                        outputStream.Write(m_reserved1) &
                        outputStream.Write(m_reserved2) &
                        outputStream.Write(m_reserved3) &
                        outputStream.Write(m_reserved4) &
                        outputStream.Write(m_reservedStr1) &
                        outputStream.Write(m_reservedStr2);
        }
    }

    /// <summary>
    /// Request to drop one entry, identified by its unique ID, from the approved list. It uses data
    /// version 1 and is outbound only.
    /// </summary>
    public class RemoveApprovedConnectionFromAcl : IDriverApiData
    {
        public RemoveApprovedConnectionFromAcl() : base(1) { }

        public byte[] m_uniqueID;

        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            // Whatever the base _Serialize writes precedes the unique ID. This class writes no
            // type code or route string of its own, unlike ApprovePciDeviceConnectionData.
            return base._Serialize(outputStream) &
                        outputStream.WriteField(m_uniqueID) &
                        outputStream.Write(m_reserved1) &
                        outputStream.Write(m_reserved2) &
                        outputStream.Write(m_reserved3) &
                        outputStream.Write(m_reserved4) &
                        outputStream.Write(m_reservedStr1) &
                        outputStream.Write(m_reservedStr2);
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }
    }

    /// <summary>
    /// One approved-list entry at data version 2, read as unique ID, model and vendor names,
    /// pre-boot flag and reserved trailer.
    /// </summary>
    public class ApprovedConnectionInfo : IDriverApiData
    {
        public ApprovedConnectionInfo() : base(2) { }

        public byte[] m_uniqueID;
        public string m_modelName;
        public string m_vendorName;
        public bool m_inPreBoot;

        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;

        public string m_reservedStr1;
        public string m_reservedStr2;

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return inputStream.ReadByteVector(ref m_uniqueID) &
                        inputStream.Read(ref m_modelName) &
                        inputStream.Read(ref m_vendorName) &
                        inputStream.Read(ref m_inPreBoot) &
                        inputStream.Read(ref m_reserved1) &
                        inputStream.Read(ref m_reserved2) &
                        inputStream.Read(ref m_reserved3) &
                        inputStream.Read(ref m_reserved4) &
                        inputStream.Read(ref m_reservedStr1) &
                        inputStream.Read(ref m_reservedStr2);
        }
    }

    public class ApprovedConnectionsList : IDriverApiData
    {
        public ApprovedConnectionsList() : base(1) { }

        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;

        public string m_reservedStr1;
        public string m_reservedStr2;

        public List<ApprovedConnectionInfo> m_approvedConnections = new List<ApprovedConnectionInfo>();

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            bool success = true;
            m_approvedConnections.Clear();

            // Here the UInt64 count and its entries come before the reserved trailer, the opposite
            // of TopologyInfo, where the reserved fields lead. A count of 0 yields an empty list,
            // and the trailer is read straight away.
            UInt64 i = 0;
            success &= inputStream.Read(ref i);
            for (UInt64 index = 0; index < i; index++)
            {
                ApprovedConnectionInfo ApprovedConnectionInfo = new ApprovedConnectionInfo();
                // An entry that fails to read is still added and the loop goes on. Only the
                // returned flag shows the failure.
                success &= ApprovedConnectionInfo.Deserialize(inputStream);
                m_approvedConnections.Add(ApprovedConnectionInfo);
            }

            success &= inputStream.Read(ref m_reserved1) &
                         inputStream.Read(ref m_reserved2) &
                         inputStream.Read(ref m_reserved3) &
                         inputStream.Read(ref m_reserved4) &
                         inputStream.Read(ref m_reservedStr1) &
                         inputStream.Read(ref m_reservedStr2);
            return success;
        }
    }

    /// <summary>
    /// Firmware update request at data version 2, written only.
    /// </summary>
    public class FirmwareUpdateInfo : IDriverApiData
    {
        public FirmwareUpdateInfo() : base(2) { }

        public byte[] m_routeString;
        public bool m_skipPreChecks;

        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        public byte[] m_image;
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            // m_skipPreChecks is written as a bool right after the route string. The image goes
            // last, after the reserved strings, so it is the final field of the request.
            return outputStream.WriteField(m_routeString) &
                        outputStream.Write(m_skipPreChecks) &
                        outputStream.Write(m_reserved1) &
                        outputStream.Write(m_reserved2) &
                        outputStream.Write(m_reserved3) &
                        outputStream.Write(m_reserved4) &
                        outputStream.Write(m_reservedStr1) &
                        outputStream.Write(m_reservedStr2) &
                        outputStream.WriteField(m_image);

        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }
    }

    /// <summary>
    /// Status query that names its target only by route string.
    /// </summary>
    public class FirmwareUpdateStatusInput : IDriverApiData
    {
        public FirmwareUpdateStatusInput() : base(1) { }
        public byte[] m_routeString;

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return outputStream.WriteField(m_routeString);
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }
    }

    /// <summary>
    /// Firmware update progress reply at data version 2: route string, raw state, bytes written and
    /// image length.
    /// </summary>
    public class FirmwareUpdateStatusOutput : IDriverApiData
    {
        /// <summary>
        /// Names for m_state, for example 5 is AuthenticationError. The field itself stays a
        /// UInt32.
        /// </summary>
        public enum State
        {
            Idle = 0,
            WritingToNvm = 1,
            Authenticating = 2,
            PowerCycling = 3,
            Error = 4,
            AuthenticationError = 5
        }

        public FirmwareUpdateStatusOutput() : base(2) { }
        public byte[] m_routeString;
        public UInt32 m_state;
        public UInt32 m_bytesWritten;
        public UInt32 m_imageLength;

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return inputStream.ReadByteVector(ref m_routeString) &
                        inputStream.Read(ref m_state) &
                        inputStream.Read(ref m_bytesWritten) &
                        inputStream.Read(ref m_imageLength);
        }

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return false;
        }
    }

    /// <summary>
    /// I2C read request at data version 1. _Serialize and _Deserialize list the fields in the same
    /// order, so the two stay in step only if both are changed together.
    /// </summary>
    public class I2cAccessIoctlReadInputData : IDriverApiData
    {
        public I2cAccessIoctlReadInputData() : base(1) { }

        public byte[] m_routeString;
        public UInt32 m_port;
        public UInt32 m_offset;
        public UInt32 m_length;
        public UInt32 m_reserved1;
        public UInt32 m_reserved2;
        public UInt32 m_reserved3;
        public UInt32 m_reserved4;
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return outputStream.WriteField(m_routeString) &
                        outputStream.Write(m_port) &
                        outputStream.Write(m_offset) &
                        outputStream.Write(m_length) &
                        outputStream.Write(m_reserved1) &
                        outputStream.Write(m_reserved2) &
                        outputStream.Write(m_reserved3) &
                        outputStream.Write(m_reserved4) &
                        outputStream.Write(m_reservedStr1) &
                        outputStream.Write(m_reservedStr2);
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return inputStream.ReadByteVector(ref m_routeString) &
                        inputStream.Read(ref m_port) &
                        inputStream.Read(ref m_offset) &
                        inputStream.Read(ref m_length) &
                        inputStream.Read(ref m_reserved1) &
                        inputStream.Read(ref m_reserved2) &
                        inputStream.Read(ref m_reserved3) &
                        inputStream.Read(ref m_reserved4) &
                        inputStream.Read(ref m_reservedStr1) &
                        inputStream.Read(ref m_reservedStr2);
        }
    }
}
