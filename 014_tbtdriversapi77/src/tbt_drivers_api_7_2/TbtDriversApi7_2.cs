/*
 * Defines the records exchanged with the driver at API version 7.2, each converting itself to or
 * from the driver's field stream through overrides of _Serialize and _Deserialize. Incoming
 * records such as DriverEvent, TopologyInfo and ApprovedConnectionsList read a fixed sequence of
 * fields. They then build nested records by calling Deserialize on new instances, so the read
 * order in every class must match the order in which the fields arrive. Outgoing records such as
 * ApprovePciDeviceConnectionData and FirmwareUpdateInfo write their fields in one fixed order.
 * Convert copies marshalable structures to and from raw bytes through unmanaged memory, and
 * DriverApiVersion_7_2 checks a reported version against 7.2.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace tbt_drivers_api_7_2
{
    using System.Runtime.InteropServices;
    using DWORD = System.UInt32;
    using UINT8 = System.Byte;
    using UINT16 = System.UInt16;
    using UINT32 = System.UInt32;
    using UINT64 = System.UInt64;
    using BOOL = System.Int32;

    #region constants

    /// <summary>
    /// Sequential layout with Pack = 1 keeps the fields in declaration order with no padding bytes
    /// between them when an instance is marshaled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class DriverApiVersion_7_2 : tbt_drivers_api.DriverApiVersion
    {
        /// <summary>
        /// These two numbers are the version this code targets, and IsCompatible compares the
        /// inherited major and minor fields against them.
        /// </summary>
        public static uint MAJOR_API_VERSION = 7;
        public static uint MINOR_API_VERSION = 2;

        /// <summary>
        /// Requires an exact match of both parts, so a reported 7.2 passes while 7.1 or 7.3 fails;
        /// a newer minor version is not accepted.
        /// </summary>
        public bool IsCompatible()
        {
            if (major == MAJOR_API_VERSION && minor == MINOR_API_VERSION) return true;
            else return false;
        }
    }

    #endregion


    /// <summary>
    /// Both methods stage the data in an unmanaged buffer whose size is exactly Marshal.SizeOf of
    /// T, so T must be a type the marshaler can size.
    /// </summary>
    public static class Convert
    {
        // Convert byte[] to custom Structure
        public static T ByteArrayToStructure<T>(byte[] arr)
        {
            // len is the unmanaged size of T, so arr must hold at least len bytes or Marshal.Copy
            // throws, and any bytes past len are ignored.
            Int32 len = Marshal.SizeOf(typeof(T));
            IntPtr i = Marshal.AllocHGlobal(len);
            // The finally block releases the unmanaged buffer even when the copy or PtrToStructure
            // throws.
            try
            {
                Marshal.Copy(arr, 0, i, len);
                // PtrToStructure builds a new managed instance from the buffer, so the result does
                // not point into arr or into the buffer freed below.
                return (T)Marshal.PtrToStructure(i, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(i);
            }
        }

        // Convert Structure to byte[]
        public static byte[] StructureToByteArray<T>(T obj)
        {
            Int32 len = Marshal.SizeOf(typeof(T));

            // The output array is exactly the unmanaged size of T, the same size
            // ByteArrayToStructure expects back.
            Byte[] arr = new Byte[len];

            IntPtr ptr = Marshal.AllocHGlobal(len);

            // Passing false tells StructureToPtr not to release old contents first, which fits a
            // freshly allocated buffer that holds no earlier structure.
            Marshal.StructureToPtr(obj, ptr, false);

            Marshal.Copy(ptr, arr, 0, len);

            Marshal.FreeHGlobal(ptr);

            return arr;
        }
    }

    /// <summary>
    /// Driver and host controller status sent by the driver; its _Serialize returns false, so
    /// instances are filled from a stream and not written.
    /// </summary>
    public class DeviceInfo : tbt_drivers_api.IDriverApiData
    {
        [Flags]
        public enum DeviceInfoFlags
        {
            /// <summary>
            /// A bit inside m_flags, tested as (m_flags &amp;
            /// (uint)DeviceInfoFlags.AutoConnectEnabled) != 0.
            /// </summary>
            AutoConnectEnabled = 0x1
        };

        public string m_driverVersion = null;
        public string m_driverBuildTime = null;
        public string m_driverBuildDate = null;
        public string m_driverBuildGitHash = null;
        public string m_driverBuildConfiguration = null;
        public string m_driverBuildPlatform = null;
        public string m_hostControllerName = null;
        public uint m_hostControllerDeviceId = 0;
        public string m_busDeviceFunction = null;

        public uint m_numberOfPorts = 0;
        public uint m_thunderboltGeneration = 0;
        public bool m_inSafeMode = false;
        public bool m_hostRouterInfoValid = false;
        public string m_firmwareVersion = null;
        public uint m_ProtocolVersion = 0;
        public bool m_hostSupportsExternalGPU = false;
        public uint m_RTD3State = 0;
        public bool m_nativeEnabled = false;
        public bool m_preBootSupported = false;
        public uint m_NumBootAcl = 0;
        public uint m_securityLevel = 0; // 0=Legacy, 1 = User, 2 = Secure, 3 = DpOnly, 4 = AuthUsb
        public uint m_initializing = 0;
        public uint m_numOpenedDriverHandles = 0;
        public uint m_flags = 0; //see DeviceInfoFlags
        
        public uint m_reserved4 = 0;        
        public string m_reservedStr1 = null;
        public string m_reservedStr2 = null;

        /// <summary>
        /// Passes 3 to the base constructor, the value that TopologyNodeInfo names dataVersion.
        /// </summary>
        public DeviceInfo() : base(3) { }

        public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
        {
            // No need to marshal from C# to C++
            return false;
        }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            // The non-short-circuit & runs every Read even after one fails, so all fields are
            // consumed in exactly this order and the result is false if any read failed.
            // Reordering a field, or changing its type and with it the Read overload chosen,
            // changes what every later field receives.
            return
                inputStream.Read(ref m_driverVersion) & inputStream.Read(ref m_driverBuildTime) & inputStream.Read(ref m_driverBuildDate) &
                inputStream.Read(ref m_driverBuildGitHash) & inputStream.Read(ref m_driverBuildConfiguration) & inputStream.Read(ref m_driverBuildPlatform) &
                inputStream.Read(ref m_hostControllerName) & inputStream.Read(ref m_hostControllerDeviceId) & inputStream.Read(ref m_busDeviceFunction) &
                inputStream.Read(ref m_numberOfPorts) & inputStream.Read(ref m_thunderboltGeneration) & inputStream.Read(ref m_inSafeMode) &
                inputStream.Read(ref m_hostRouterInfoValid) & inputStream.Read(ref m_firmwareVersion) & inputStream.Read(ref m_ProtocolVersion) &
                inputStream.Read(ref m_hostSupportsExternalGPU) & inputStream.Read(ref m_RTD3State) &
                inputStream.Read(ref m_nativeEnabled) & inputStream.Read(ref m_preBootSupported) & inputStream.Read(ref m_NumBootAcl) & inputStream.Read(ref m_securityLevel) &
                inputStream.Read(ref m_initializing) & inputStream.Read(ref m_numOpenedDriverHandles) & inputStream.Read(ref m_flags) &
                inputStream.Read(ref m_reserved4) & inputStream.Read(ref m_reservedStr1) & inputStream.Read(ref m_reservedStr2);
        }
    }

    /// <summary>
    /// Common head of every topology record; each subclass reads these two fields first by calling
    /// base._Deserialize.
    /// </summary>
    public class TopologyNodeInfo : tbt_drivers_api.IDriverApiData
    {
        public UInt32 m_nodeType = 0;
        /// <summary>
        /// Stays null until a read fills it from the stream.
        /// </summary>
        public byte[] m_routeString = null;

        /// <summary>
        /// Each subclass picks its own data version, for example 5 for HostRouterInfo and
        /// EndPointInfo and 4 for InterDomainConnectionInfo.
        /// </summary>
        public TopologyNodeInfo(uint dataVersion) : base(dataVersion) { }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            // The route string comes before the node type in the stream.
            return inputStream.ReadByteVector(ref m_routeString) & inputStream.Read(ref m_nodeType);
        }
    }

    /// <summary>
    /// One host router entry, read as part of the m_hostRouters list of TopologyInfo.
    /// </summary>
    public class HostRouterInfo : TopologyNodeInfo
    {
        public string m_deviceId = null;

        public bool m_hostSupportsExternalGPU = false;
        public bool m_RTD3Capable = false;
        public bool m_nativeEnabled = false;
        /// <summary>
        /// The declared type of each field selects which Read overload runs. Changing this Byte, or
        /// the bools and the UInt32 near it, can change how much of the stream is consumed and
        /// shift every field after it.
        /// </summary>
        public Byte m_preBootSupported = 0;

        public Byte m_ProtocolVersion = 0;
        public Byte m_NumBootAcl = 0;
        public UInt32 m_securityLevel = 0; // 0=Legacy, 1 = User, 2 = Secure, 3 = DpOnly, 4 = AuthUsb
        public Byte m_NvmMajorVersion = 0;
        public Byte m_NvmMinorVersion = 0;
        public bool m_AllowOnly1stDepthUsbDevice = false;

        public uint m_reserved1 = 0;
        public uint m_reserved2 = 0;
        public uint m_reserved3 = 0;
        public uint m_reserved4 = 0;
        public string m_reservedStr1 = null;
        public string m_reservedStr2 = null;

        public HostRouterInfo() : base(5) { }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            // Base fields come first, then the host router fields in stream order; the & operator
            // keeps reading after a failure and reports false at the end.
            return base._Deserialize(inputStream) & inputStream.Read(ref m_deviceId) &
                   inputStream.Read(ref m_hostSupportsExternalGPU) & inputStream.Read(ref m_RTD3Capable) &
                   inputStream.Read(ref m_nativeEnabled) & inputStream.Read(ref m_preBootSupported) &
                   inputStream.Read(ref m_ProtocolVersion) & inputStream.Read(ref m_NumBootAcl) &
                   inputStream.Read(ref m_securityLevel) &inputStream.Read(ref m_NvmMajorVersion) &
                   inputStream.Read(ref m_NvmMinorVersion) & inputStream.Read(ref m_AllowOnly1stDepthUsbDevice) &
                   inputStream.Read(ref m_reserved1) & inputStream.Read(ref m_reserved2) & inputStream.Read(ref m_reserved3) & inputStream.Read(ref m_reserved4) &
                   inputStream.Read(ref m_reservedStr1) & inputStream.Read(ref m_reservedStr2);
        }
    }


    /// <summary>
    /// One connected device, used both in the m_endPoints list of TopologyInfo and as the payload
    /// of device events in DriverEvent.
    /// </summary>
    public class EndPointInfo : TopologyNodeInfo
    { 
        /// <summary>
        /// The values run 0 to 7 in order, and m_state stores one of them as a raw uint; for
        /// example, an m_state of 4 casts to State.Tunneled.
        /// </summary>
        public enum State
        {
            Connected = 0,
            UpstreamNotTunneled,
            WaitingForUserApproval,
            Tunneling,
            Tunneled,
            Rejected,
            UpdatingFirmware,
            Error
        };

        public string m_modelName = null;
        public string m_vendorName = null;
        public bool m_DeviceCertifiedForWindows = false;
        public bool m_LinkAggregated = false;
        public bool m_FirstDepthDevice = false;
        public bool m_LaneSpeed20G = false;
        public byte[] m_uniqueID = null;
        public byte m_ConnectionID = 0;
        public bool m_Approved = false;
        public bool m_Rejected = false;
        public bool m_Boot = false;
        public byte m_DeviceRejectionReason = 0;
        public ushort m_vendorId = 0;
        public ushort m_modelId = 0;
        public byte m_controllerNum = 0;
        public byte m_numOfControllers = 0;
        public bool m_RTD3Supported = false;
        public bool m_externalGpu = false;
        public string m_deviceId = null;
        public string m_nvmVersion = null;
        
        /// <summary>
        /// Cast to State to interpret it; a number outside 0 to 7 still casts without error and
        /// matches no named value.
        /// </summary>
        public uint m_state = 0; // State::Connected;
        public uint m_isInAcl = 0;
        public uint m_devicePower = 0; // NotPresent,Normal,Sx
        public uint m_securityLevel = 0;
        public bool m_isUpdatable = false;
        
        public uint m_reserved1 = 0;
        public uint m_reserved2 = 0;
        public uint m_reserved3 = 0;
        public uint m_reserved4 = 0;
        public string m_reservedStr1 = null;
        public string m_reservedStr2 = null;

        public EndPointInfo() : base(5) { }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            // The unique ID is read as a byte vector between the four bool flags and the
            // connection ID, and the vendor and model IDs are read through the ushort overload.
            return base._Deserialize(inputStream) & inputStream.Read(ref m_modelName) & inputStream.Read(ref m_vendorName) &
                   inputStream.Read(ref m_DeviceCertifiedForWindows) & inputStream.Read(ref m_LinkAggregated) &
                   inputStream.Read(ref m_FirstDepthDevice) & inputStream.Read(ref m_LaneSpeed20G) &
                   inputStream.ReadByteVector(ref m_uniqueID) & inputStream.Read(ref m_ConnectionID) &
                   inputStream.Read(ref m_Approved) & inputStream.Read(ref m_Rejected) &
                   inputStream.Read(ref m_Boot) & inputStream.Read(ref m_DeviceRejectionReason) &
                   inputStream.Read(ref m_vendorId) & inputStream.Read(ref m_modelId) &
                   inputStream.Read(ref m_controllerNum) & inputStream.Read(ref m_numOfControllers) &
                   inputStream.Read(ref m_RTD3Supported) &
                   inputStream.Read(ref m_externalGpu) & inputStream.Read(ref m_deviceId) & inputStream.Read(ref m_nvmVersion) &
                   inputStream.Read(ref m_state) & inputStream.Read(ref m_isInAcl) &
                   inputStream.Read(ref m_devicePower) & inputStream.Read(ref m_securityLevel) & inputStream.Read(ref m_isUpdatable) &
                   inputStream.Read(ref m_reserved1) & inputStream.Read(ref m_reserved2) & inputStream.Read(ref m_reserved3) & inputStream.Read(ref m_reserved4) &
                   inputStream.Read(ref m_reservedStr1) & inputStream.Read(ref m_reservedStr2);
        }
    }


    /// <summary>
    /// A connection to another host, carried in TopologyInfo and as the payload of inter-domain
    /// events.
    /// </summary>
    public class InterDomainConnectionInfo : TopologyNodeInfo
    {
        /// <summary>
        /// The values run 0 to 5, and m_state stores one as a uint; for example, 4 means Connected.
        /// </summary>
        public enum State
        { 
           Idle,
           InHandshake,
           LoggedOut,
           Authenticating,
           Connected,
           Error
        };

        public bool m_approveRequired = false;
        public bool m_LinkAggregated = false;
        public bool m_LaneSpeed20G = false;
        public byte[] m_RemoteHostRouterUniqueID = null;
        public byte[] m_LocalHostRouterUniqueID = null;
        public byte[] m_LocalRouteString = null;
        public byte[] m_RemoteRouteString = null;
        public uint m_state = 0;
        public string m_remoteHostName = null;
        
        public uint m_reserved1 = 0;
        public uint m_reserved2 = 0;
        public uint m_reserved3 = 0;
        public uint m_reserved4 = 0;
        public string m_reservedStr1 = null;
        public string m_reservedStr2 = null;

        public InterDomainConnectionInfo() : base(4) { }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            // After the base head come three flags, then four byte vectors in declaration order,
            // then state, the remote host name and the reserved fields.
            return base._Deserialize(inputStream) & inputStream.Read(ref m_approveRequired) & inputStream.Read(ref m_LinkAggregated) &
                   inputStream.Read(ref m_LaneSpeed20G) & inputStream.ReadByteVector(ref m_RemoteHostRouterUniqueID) &
                   inputStream.ReadByteVector(ref m_LocalHostRouterUniqueID) & inputStream.ReadByteVector(ref m_LocalRouteString) &
                   inputStream.ReadByteVector(ref m_RemoteRouteString) & inputStream.Read(ref m_state) &
                   inputStream.Read(ref m_remoteHostName) & inputStream.Read(ref m_reserved1) & inputStream.Read(ref m_reserved2) &
                   inputStream.Read(ref m_reserved3) & inputStream.Read(ref m_reserved4) & inputStream.Read(ref m_reservedStr1) &
                   inputStream.Read(ref m_reservedStr2);
        }
    }


    /// <summary>
    /// A whole topology snapshot: reserved header fields followed by three counted lists.
    /// </summary>
    public class TopologyInfo : tbt_drivers_api.IDriverApiData
    {
        public List<HostRouterInfo>  m_hostRouters = new List<HostRouterInfo>();
        public List<EndPointInfo> m_endPoints = new List<EndPointInfo>();
        public List<InterDomainConnectionInfo>  m_interDomainConnections = new List<InterDomainConnectionInfo>();

        public uint m_reserved1 = 0;
        public uint m_reserved2 = 0;
        public uint m_reserved3 = 0;
        public uint m_reserved4 = 0;
        public string m_reservedStr1 = null;
        public string m_reservedStr2 = null;

        /// <summary>
        /// Passes 3 as the data version.
        /// </summary>
        public TopologyInfo() : base(3) { }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            // Clearing first lets the same instance be deserialized again without keeping entries
            // from an earlier read.
            m_hostRouters.Clear();
            m_endPoints.Clear();
            m_interDomainConnections.Clear();

            bool result = true;
            // The reserved fields come before the lists here, unlike ApprovedConnectionsList,
            // where they follow the entries.
            result &= inputStream.Read(ref m_reserved1);
            result &= inputStream.Read(ref m_reserved2);
            result &= inputStream.Read(ref m_reserved3);
            result &= inputStream.Read(ref m_reserved4);
            result &= inputStream.Read(ref m_reservedStr1);
            result &= inputStream.Read(ref m_reservedStr2);

            // Each list is preceded by its own 64-bit count; for example, counts of 2, 0 and 1
            // yield two host routers, no endpoints and one inter-domain connection.
            System.UInt64 numHr = 0;
            result &= inputStream.Read(ref numHr);
            for (System.UInt64 i = 0; i < numHr; ++i)
            {
                HostRouterInfo hr = new HostRouterInfo();
                // A failed element is still added and the loop goes on, so result turns false
                // while the lists keep whatever was read.
                result &= hr.Deserialize(inputStream);
                m_hostRouters.Add(hr);
            }

            System.UInt64 numEp = 0;
            result &= inputStream.Read(ref numEp);
            for (System.UInt64 i = 0; i < numEp; ++i)
            {
                EndPointInfo ep = new EndPointInfo();
                result &= ep.Deserialize(inputStream);
                m_endPoints.Add(ep);
            }

            System.UInt64 numIdc = 0;
            result &= inputStream.Read(ref numIdc);
            for (System.UInt64 i = 0; i < numIdc; ++i)
            {
                InterDomainConnectionInfo idc = new InterDomainConnectionInfo();
                result &= idc.Deserialize(inputStream);
                m_interDomainConnections.Add(idc);
            }
            // True only if the header, all three counts and every element read succeeded.
            return result;
        }
    }


    /// <summary>
    /// Payload of a FirmwareUpdateComplete event; m_status holds a Status value as a raw uint.
    /// </summary>
    public class FirmwareUpdateCompleteInfo : tbt_drivers_api.IDriverApiData
    {
        /// <summary>
        /// 0 means success, and 1 to 4 name the stage that failed.
        /// </summary>
        public enum Status
        {
            Successful = 0,
            ImagePrecheckFailed,
            WriteToNvmFailed,
            AuthenticationFailed,
            PowerCycleFailed
        };

        public byte[] m_routeString = null;
        public uint m_status = 0;
        public uint m_bytesWritten = 0;
        public uint m_imageLength = 0;

        public uint m_reserved1 = 0;
        public uint m_reserved2 = 0;
        public uint m_reserved3 = 0;
        public uint m_reserved4 = 0;
        public string m_reservedStr1 = null;
        public string m_reservedStr2 = null;

        public FirmwareUpdateCompleteInfo() : base(1) { }

        public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
        {
            // No need to marshal from C# to C++
            return false;
        }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            return inputStream.ReadByteVector(ref m_routeString) & inputStream.Read(ref m_status) & inputStream.Read(ref m_bytesWritten) &
                   inputStream.Read(ref m_imageLength) & inputStream.Read(ref m_reserved1) & inputStream.Read(ref m_reserved2) &
                   inputStream.Read(ref m_reserved3) & inputStream.Read(ref m_reserved4) & inputStream.Read(ref m_reservedStr1) &
                   inputStream.Read(ref m_reservedStr2);
        }
    }


    /// <summary>
    /// A driver notification: a fixed header holding the event number and reserved fields, followed
    /// by a payload whose kind depends on the event.
    /// </summary>
    public class DriverEvent : tbt_drivers_api.IDriverApiData
    {
        /// <summary>
        /// Numbered 0 to 11 in order; the stream carries the number as a uint.
        /// </summary>
        public enum Event
        {
            Unknown = 0,
            TopologyChanged = 1,
            DeviceConnected,
            ApproveDeviceRequired,
            DeviceDisconncted,
            DeviceTunneled,
            InterDomainConnected,
            InterDomainDisconnected,
            FirmwareUpdateComplete,
            DeviceSecurityLevelMismatch,
            DeviceSL2ChallengeFailed,
            DriverAboutToRemove
        };

        /// <summary>
        /// Stays Unknown until a read sets it from the stream.
        /// </summary>
        public Event m_event = Event.Unknown;

        public uint m_reserved1 = 0;
        public uint m_reserved2 = 0;
        public uint m_reserved3 = 0;
        public uint m_reserved4 = 0;
        public string m_reservedStr1 = null;
        public string m_reservedStr2 = null;

        /// <summary>
        /// After deserialization at most one of these four references is set, chosen by m_event.
        /// </summary>
        public TopologyInfo m_topologyInfo = null;
        public EndPointInfo m_endPointInfo = null;
        public InterDomainConnectionInfo m_interDomainConnectionInfo = null;
        public FirmwareUpdateCompleteInfo m_firmwareUpdateCompleteInfo = null;

        public DriverEvent() : base(4) { }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            // Clearing the payload references keeps a reused instance from exposing the payload of
            // an earlier event.
            m_topologyInfo = null;
            m_endPointInfo = null;
            m_interDomainConnectionInfo = null;
            m_firmwareUpdateCompleteInfo = null;
            uint event_type = 0;
            bool result = inputStream.Read(ref event_type);
            // Any uint casts to Event without error; a number with no matching case falls to the
            // default branch below.
            m_event = (Event)event_type;
            result &= inputStream.Read(ref m_reserved1);
            result &= inputStream.Read(ref m_reserved2);
            result &= inputStream.Read(ref m_reserved3);
            result &= inputStream.Read(ref m_reserved4);
            result &= inputStream.Read(ref m_reservedStr1);
            result &= inputStream.Read(ref m_reservedStr2);
            // Stops before the payload when any header field failed, leaving all four payload
            // references null.
            if (result == false) return result;

            // For example, event number 1 reads a TopologyInfo, 2 (DeviceConnected) reads an
            // EndPointInfo, 6 reads an InterDomainConnectionInfo and 8 reads a
            // FirmwareUpdateCompleteInfo.
            switch (m_event)
            {
                case Event.TopologyChanged:
                    m_topologyInfo = new TopologyInfo();
                    return m_topologyInfo.Deserialize(inputStream);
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
                // This event carries no payload, so nothing more is read and all payload
                // references stay null.
                case Event.DriverAboutToRemove:
                    return true; 
                // Unknown (0) and any number above 11 make the read fail after the header has been
                // consumed.
                default:
                    return false;
            }
        }
    }


    /// <summary>
    /// Base for outgoing requests aimed at one device; it writes a type tag and the route string
    /// ahead of the subclass fields.
    /// </summary>
    public class DeviceApiData : tbt_drivers_api.IDriverApiData
    {
        public enum Type
        {
            PciDeviceConnectionConfig = 0
        };

        public byte[] m_routeString = null;
        /// <summary>
        /// Written as a uint, and subclasses set it in their constructors.
        /// </summary>
        protected Type m_type = Type.PciDeviceConnectionConfig;

        public DeviceApiData(uint version) : base(version) { }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            return false; // this function should not be used;
        }
        public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
        {
            // The tag goes before the route string, and subclasses append their own fields after
            // calling this method.
            return outputStream.Write((uint) m_type) &
                   outputStream.WriteField(m_routeString);
        }
    };

    /// <summary>
    /// Request to approve or reject one device connection.
    /// </summary>
    public class ApprovePciDeviceConnectionData : DeviceApiData
    {
        /// <summary>
        /// Written as a uint from 0 to 3.
        /// </summary>
        public enum ApprovalTypes
        {
            Rejected = 0,
            ApprovedOnce = 1,
            ApprovedAlways = 2,
            ApprovedAlwaysAddToPreBoot = 3
        };

        public byte[] m_uniqueID = null;
        public byte m_ConnectionID = 0;
        public ApprovalTypes m_approvalType = ApprovalTypes.Rejected;
        public uint m_reserved1 = 0;
        public uint m_reserved2 = 0;
        public uint m_reserved3 = 0;
        public uint m_reserved4 = 0;
        /// <summary>
        /// Outgoing records start their reserved strings as Reserved, while incoming ones start
        /// them as null and take whatever the stream holds.
        /// </summary>
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";

        public ApprovePciDeviceConnectionData() : base(3)
        {
            m_type = Type.PciDeviceConnectionConfig;
        }

        public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
        {
            // After the DeviceApiData header come the unique ID, the connection ID as one byte,
            // the approval type as a uint and then the reserved fields.
            return base._Serialize(outputStream) &
                outputStream.WriteField(m_uniqueID) & outputStream.Write(m_ConnectionID) & outputStream.Write((uint) m_approvalType) &
                outputStream.Write(m_reserved1) & outputStream.Write(m_reserved2) & outputStream.Write(m_reserved3) &
                outputStream.Write(m_reserved4) & outputStream.Write(m_reservedStr1) & outputStream.Write(m_reservedStr2);
        }
    };

    /// <summary>
    /// Request naming one approved connection by its unique ID; _Deserialize returns false, so it
    /// is only written.
    /// </summary>
    public class RemoveApprovedConnectionFromAcl : tbt_drivers_api.IDriverApiData
    {
        public byte[] m_uniqueID = null;

        public uint m_reserved1 = 0;
        public uint m_reserved2 = 0;
        public uint m_reserved3 = 0;
        public uint m_reserved4 = 0;
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";

        public RemoveApprovedConnectionFromAcl() : base(1) { }

        public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
        {
            // The base here is IDriverApiData, not DeviceApiData, so the DeviceApiData type tag
            // and route string are not part of this record.
            return base._Serialize(outputStream) & 
               outputStream.WriteField(m_uniqueID) & 
               outputStream.Write(m_reserved1) & outputStream.Write(m_reserved2) & outputStream.Write(m_reserved3) & outputStream.Write(m_reserved4) &
               outputStream.Write(m_reservedStr1) & outputStream.Write(m_reservedStr2);
        }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            return false;
        }
    };

    /// <summary>
    /// One entry of ApprovedConnectionsList.
    /// </summary>
    public class ApprovedConnectionInfo : tbt_drivers_api.IDriverApiData
    {
        public byte[] m_uniqueID = null;
        public string m_modelName = null;
        public string m_vendorName = null;
        public bool m_inPreBoot = false;

        public uint m_reserved1 = 0;
        public uint m_reserved2 = 0;
        public uint m_reserved3 = 0;
        public uint m_reserved4 = 0;
        public string m_reservedStr1 = null;
        public string m_reservedStr2 = null;

        public ApprovedConnectionInfo() : base(2) { }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            // The unique ID comes first, then the model and vendor names, the pre-boot flag and
            // the reserved fields.
            return inputStream.ReadByteVector(ref m_uniqueID) & inputStream.Read(ref m_modelName) & inputStream.Read(ref m_vendorName) &
                   inputStream.Read(ref m_inPreBoot) & inputStream.Read(ref m_reserved1) & inputStream.Read(ref m_reserved2) &
                   inputStream.Read(ref m_reserved3) & inputStream.Read(ref m_reserved4) & inputStream.Read(ref m_reservedStr1) &
                   inputStream.Read(ref m_reservedStr2);
        }
    }

    /// <summary>
    /// The list of approved connections returned by the driver.
    /// </summary>
    public class ApprovedConnectionsList : tbt_drivers_api.IDriverApiData
    {
        public List<ApprovedConnectionInfo> m_approvedConnections = new List<ApprovedConnectionInfo>();

        public uint m_reserved1 = 0;
        public uint m_reserved2 = 0;
        public uint m_reserved3 = 0;
        public uint m_reserved4 = 0;
        public string m_reservedStr1 = null;
        public string m_reservedStr2 = null;

        public ApprovedConnectionsList() : base(1) { }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            bool result = true;
            m_approvedConnections.Clear();
            System.UInt64 count = 0;
            // The 64-bit entry count comes first and the reserved fields follow all entries; for
            // example, a count of 3 reads three ApprovedConnectionInfo records before m_reserved1.
            result &= inputStream.Read(ref count);
            for (System.UInt64 i = 0; i < count; ++i)
            {
                ApprovedConnectionInfo aci = new ApprovedConnectionInfo();
                // A failed entry is still added and later entries are still read, so result
                // records the failure without stopping the loop.
                result &= aci.Deserialize(inputStream);
                m_approvedConnections.Add(aci);
            }
            result &= inputStream.Read(ref m_reserved1);
            result &= inputStream.Read(ref m_reserved2);
            result &= inputStream.Read(ref m_reserved3);
            result &= inputStream.Read(ref m_reserved4);
            result &= inputStream.Read(ref m_reservedStr1);
            result &= inputStream.Read(ref m_reservedStr2);
            return result;
        }
    }

    /// <summary>
    /// Firmware update request for the device at m_routeString; it carries the image bytes and is
    /// only written.
    /// </summary>
    public class FirmwareUpdateInfo : tbt_drivers_api.IDriverApiData
    {
        public byte[] m_routeString = null;
        public bool m_skipPreChecks = false;

        public uint m_reserved1 = 0;
        public uint m_reserved2 = 0;
        public uint m_reserved3 = 0;
        public uint m_reserved4 = 0;
        public string m_reservedStr1 = "Reserved";
        public string m_reservedStr2 = "Reserved";

        public byte[] m_image = null;

        public FirmwareUpdateInfo() : base(2) { }

        public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
        {
            // The image is written last, after the reserved fields, so everything before it has a
            // fixed order and the image ends the record.
            return outputStream.WriteField(m_routeString) & outputStream.Write(m_skipPreChecks) &
                outputStream.Write(m_reserved1) & outputStream.Write(m_reserved2) & outputStream.Write(m_reserved3) &
                outputStream.Write(m_reserved4) & outputStream.Write(m_reservedStr1) & outputStream.Write(m_reservedStr2) &
                outputStream.WriteField(m_image);
        }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            return false;
        }
    };

    /// <summary>
    /// Asks for update progress of the device at m_routeString, and its reply is read into
    /// FirmwareUpdateStatusOutput.
    /// </summary>
    public class FirmwareUpdateStatusInput : tbt_drivers_api.IDriverApiData
    {
        public byte[] m_routeString = null;

        public FirmwareUpdateStatusInput() : base(1) { }

        public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
        {
            // Only the route string is sent.
            return outputStream.WriteField(m_routeString);
        }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            return false;
        }
    }

    /// <summary>
    /// Progress reply for a firmware update; it is read and never written.
    /// </summary>
    public class FirmwareUpdateStatusOutput : tbt_drivers_api.IDriverApiData
    {
        public enum State
        {
            Idle = 0,
            WritingToNvm,
            Authenticating,
            PowerCycling,
            Error,
            AuthenticationError
        };

        public byte[] m_routeString = null;
        /// <summary>
        /// Holds a State value as a uint, and m_bytesWritten over m_imageLength gives progress; for
        /// example, 4096 of 16384 is one quarter.
        /// </summary>
        public uint m_state = 0;
        public uint m_bytesWritten = 0;
        public uint m_imageLength = 0;

        public FirmwareUpdateStatusOutput() : base(2) { }

        public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
        {
            // The route string comes back first, followed by the state, the bytes written and the
            // image length.
            return inputStream.ReadByteVector(ref m_routeString) & inputStream.Read(ref m_state) & inputStream.Read(ref m_bytesWritten) &
                   inputStream.Read(ref m_imageLength);
        }

        public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
        {
            return false;
        }
    }
}
