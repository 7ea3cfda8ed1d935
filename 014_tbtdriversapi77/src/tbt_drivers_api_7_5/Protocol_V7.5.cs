/*
 * Holds the version 7.5 message types for talking to the driver, plus a version check and helpers
 * that copy blittable structs to and from byte arrays. Each message class derives from
 * IDriverApiData and moves its public fields into a DriverApiOutputStream or out of a
 * DriverApiInputStream in a fixed order, which the other side must match field for field. Received
 * data nests: DriverEvent reads a header and then, depending on its event code, one TopologyInfo,
 * EndPointInfo, InterDomainConnectionInfo or FirmwareUpdateCompleteInfo. TopologyInfo reads three
 * count-prefixed lists whose elements each start with the route string and node type read by
 * TopologyNodeInfo. The field sequences join per-field results with the non-short-circuit &, so
 * every read or write runs and any single failure makes the total false.
 */
using System;
using System.Runtime.InteropServices;
using tbt_drivers_api;
using tbt_drivers_api_7_5;
using System.Collections.Generic;

namespace tbt_drivers_api_7_5
{
    /// <summary>
    /// Sequential layout with Pack = 1 makes the marshaller lay out instance fields in declaration
    /// order with no padding. The static version constants below take no part in that layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class DriverApiVersion_7_5 : DriverApiVersion
    {
        /// <summary>
        /// These are the only major and minor values IsCompatible accepts. They are public static
        /// fields, not const, so they are read at run time on each call.
        /// </summary>
        public static uint  MAJOR_API_VERSION            = 7;
        public static uint  MINOR_API_VERSION            = 5;

        /// <summary>
        /// Needs an exact match on both parts, with no range. A peer reporting 7.5 passes. A peer
        /// reporting 7.6 or 8.5 fails.
        /// </summary>
        public  bool        IsCompatible()
        {
            if (major == MAJOR_API_VERSION && minor == MINOR_API_VERSION)
            {
                return (true);
            }

            return (false);
        }
    };

    /// <summary>
    /// These helpers rely on Marshal.SizeOf, so T must be a type the interop marshaller can size
    /// and lay out, such as DriverApiVersion_7_5. Otherwise SizeOf throws before any unmanaged
    /// memory is allocated.
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// Copies the first SizeOf(T) bytes of arr into a scratch unmanaged buffer and builds a T
        /// from it. Extra trailing bytes in arr are ignored.
        /// </summary>
        public static T ByteArrayToStructure<T>(byte[] arr)
        {
            // The buffer size comes from the marshalled size of T, not from arr.Length. With Pack
            // = 1 it is simply the sum of the field sizes.
            int size = Marshal.SizeOf(typeof(T));
            IntPtr i = Marshal.AllocHGlobal(size);

            try
            {
                // If arr holds fewer than size bytes, Marshal.Copy throws. The finally block still
                // releases the buffer.
                Marshal.Copy(arr, 0, i, size);
                // PtrToStructure creates a new managed T from the unmanaged bytes. The returned
                // object does not refer to the freed buffer.
                T str = (T)Marshal.PtrToStructure(i, typeof(T));

                return str;
            }
            finally
            {
                // Runs on both the normal return and the exception paths, so the HGlobal
                // allocation made above is released exactly once.
                Marshal.FreeHGlobal(i);
            }
        }

        /// <summary>
        /// Does the reverse of ByteArrayToStructure. It marshals obj into unmanaged memory and then
        /// copies exactly SizeOf(T) bytes into a new managed array.
        /// </summary>
        public static byte[] StructureToByteArray<T>(T obj)
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] arr = new byte[size];

            IntPtr i = Marshal.AllocHGlobal(size);
            // Passing false for fDeleteOld tells StructureToPtr not to free old contents first.
            // That is required here because the freshly allocated buffer holds no earlier
            // structure.
            Marshal.StructureToPtr(obj, i, false);
            Marshal.Copy(i, arr, 0, size);
            // The buffer is released only after the bytes have been copied into arr, so the
            // returned array is independent of it.
            Marshal.FreeHGlobal(i);

            return arr;
        }
    }

    /// <summary>
    /// A receive-only description of the driver build, the host controller and its state.
    /// _Deserialize fills the fields, while _Serialize always reports false. The uint m_flags field
    /// carries the DeviceInfoFlags bits.
    /// </summary>
    public class DeviceInfo : IDriverApiData
    {
        public string   m_driverVersion;
        public string   m_driverBuildTime;
        public string   m_driverBuildDate;
        public string   m_driverBuildGitHash;
        public string   m_driverBuildConfiguration;
        public string   m_driverBuildPlatform;
        public string   m_hostControllerName;
        public uint     m_hostControllerDeviceId;
        public string   m_busDeviceFunction;
        public uint     m_numberOfPorts;
        public uint     m_thunderboltGeneration;
        public bool     m_inSafeMode;
        public bool     m_hostRouterInfoValid;
        public string   m_firmwareVersion;
        public uint     m_ProtocolVersion;
        public bool     m_hostSupportsExternalGPU;
        public uint     m_RTD3State;
        public bool     m_nativeEnabled;
        public bool     m_preBootSupported;
        public uint     m_NumBootAcl;
        public uint     m_securityLevel;
        public uint     m_initializing;
        public uint     m_numOpenedDriverHandles;
        /// <summary>
        /// A bit set interpreted through DeviceInfoFlags. For example, a value of 5 means
        /// AutoConnectEnabled (1) plus kernelDmaProtectionInfoValid (4), with
        /// kernelDmaProtectionEnabled (2) clear.
        /// </summary>
        public uint     m_flags;
        public uint     m_reserved4;
        public string   m_reservedStr1;
        public string   m_reservedStr2;

        /// <summary>
        /// Each member is a single bit, so several can be combined in m_flags and tested with
        /// HasFlag or a bitwise AND after casting.
        /// </summary>
        [Flags]
        public enum DeviceInfoFlags
        {
            kernelDmaProtectionInfoValid = 1 << 2,
            kernelDmaProtectionEnabled = 1 << 1,
            AutoConnectEnabled = 1 << 0
        };

        /// <summary>
        /// Passes the data version number 3 to the base class. The sibling types pass their own
        /// numbers the same way.
        /// </summary>
        public DeviceInfo() : base(3)
        {
        }

        /// <summary>
        /// This type is only ever read from the driver, so writing it always returns false.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return false;
        }

        /// <summary>
        /// Fields are read strictly in declaration order, so inserting or reordering a field shifts
        /// every field after it. Because &amp; does not short-circuit, a failed read does not stop
        /// the later reads, and the method returns false if any one of them failed.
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

    };

    /// <summary>
    /// Shared base for nodes in the topology. It reads the route string and then the node type, and
    /// the subclasses call it first so that every node record begins with those two values.
    /// </summary>
    public class TopologyNodeInfo : IDriverApiData
    {
        public uint     m_nodeType;
        public byte[]   m_routeString;

        /// <summary>
        /// The version comes from the subclass: HostRouterInfo and EndPointInfo pass 5, and
        /// InterDomainConnectionInfo passes 4.
        /// </summary>
        public TopologyNodeInfo(uint dataVersion) : base(dataVersion)
        {
        }


        /// <summary>
        /// On the wire the route string comes before the node type, even though the fields are
        /// declared the other way round.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return inputStream.ReadByteVector(ref m_routeString) & inputStream.Read(ref m_nodeType);
        }
    }

    /// <summary>
    /// Describes one host router in a TopologyInfo. After the common node prefix it adds controller
    /// capabilities, security level, NVM version bytes and reserved values.
    /// </summary>
    public class HostRouterInfo : TopologyNodeInfo
    {
        public string   m_deviceId;
        public bool     m_hostSupportsExternalGPU;
        public bool     m_RTD3Capable;
        public bool     m_nativeEnabled;
        public byte     m_preBootSupported;
        public byte     m_ProtocolVersion;
        public byte     m_NumBootAcl;
        public uint     m_securityLevel;
        public byte     m_NvmMajorVersion;
        public byte     m_NvmMinorVersion;
        public bool     m_AllowOnly1stDepthUsbDevice;
        public uint     m_reserved1;
        public uint     m_reserved2;
        public uint     m_reserved3;
        public uint     m_reserved4;
        public string   m_reservedStr1;
        public string   m_reservedStr2;

        public HostRouterInfo() : base(5)
        {
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            // The base call must stay first so that the route string and node type are consumed
            // before the router-specific fields.
            return  base._Deserialize(inputStream) &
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
    /// Describes one connected device. Besides its own fields it carries the unique ID and
    /// connection ID that ApprovePciDeviceConnectionData sends back when a device is approved or
    /// rejected.
    /// </summary>
    public class EndPointInfo : TopologyNodeInfo
    {
        public string   m_modelName;
        public string   m_vendorName;
        public bool     m_DeviceCertifiedForWindows;
        public bool     m_LinkAggregated;
        public bool     m_FirstDepthDevice;
        public bool     m_LaneSpeed20G;
        public byte[]   m_uniqueID;
        public byte     m_ConnectionID;
        public bool     m_Approved;
        public bool     m_Rejected;
        public bool     m_Boot;
        public byte     m_DeviceRejectionReason;
        public ushort   m_vendorId;
        public ushort   m_modelId;
        public byte     m_controllerNum;
        public byte     m_numOfControllers;
        public bool     m_RTD3Supported;
        public bool     m_externalGpu;
        public string   m_deviceId;
        public string   m_nvmVersion;
        public uint     m_state;
        public uint     m_isInAcl;
        public uint     m_devicePower;
        public uint     m_securityLevel;
        public bool     m_isUpdatable;
        public uint     m_reserved1;
        public uint     m_reserved2;
        public uint     m_reserved3;
        public uint     m_reserved4;
        public string   m_reservedStr1;
        public string   m_reservedStr2;

        /// <summary>
        /// m_state is a uint on the wire, so callers cast it to this enum. A value above 7 has no
        /// named member.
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
        };

        public EndPointInfo() : base(5)
        {
        }

        /// <summary>
        /// After the common node prefix, the unique ID is read as a length-carrying byte vector.
        /// The remaining fields are fixed-size values or strings, read in declaration order.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return  base._Deserialize(inputStream) &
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
    /// Describes a host-to-host link. It reads both host routers' unique IDs and both route strings
    /// as byte vectors, after the common node prefix.
    /// </summary>
    public class InterDomainConnectionInfo:TopologyNodeInfo
    {
        public bool     m_approveRequired;
        public bool     m_LinkAggregated;
        public bool     m_LaneSpeed20G;
        public byte[]   m_RemoteHostRouterUniqueID;
        public byte[]   m_LocalHostRouterUniqueID;
        public byte[]   m_LocalRouteString;
        public byte[]   m_RemoteRouteString;
        public uint     m_state;
        public string   m_remoteHostName;
        public uint     m_reserved1;
        public uint     m_reserved2;
        public uint     m_reserved3;
        public uint     m_reserved4;
        public string   m_reservedStr1;
        public string   m_reservedStr2;

        /// <summary>
        /// The members take implicit values: Idle is 0, InHandshake 1, LoggedOut 2, Authenticating
        /// 3, Connected 4 and Error 5. They are compared against the uint m_state.
        /// </summary>
        public enum State
        {
            Idle = 0,
            InHandshake,
            LoggedOut,
            Authenticating,
            Connected,
            Error,
        };

        public InterDomainConnectionInfo() : base(4)
        {
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            // The four byte vectors are read in this order: remote unique ID, local unique ID,
            // local route string, remote route string. That differs from the order of the field
            // names, so it must be kept as written.
            return  base._Deserialize(inputStream) &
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
    };


    /// <summary>
    /// A snapshot of the whole topology, delivered inside a TopologyChanged event. Its three lists
    /// are refilled on every deserialization.
    /// </summary>
    public class TopologyInfo : IDriverApiData
    {
        public List<HostRouterInfo>         m_hostRouters = new List<HostRouterInfo>();
        public List<EndPointInfo>           m_endPoints = new List<EndPointInfo>();
        public List<InterDomainConnectionInfo> m_interDomainConnections = new List<InterDomainConnectionInfo>();
        
        public uint     m_reserved1;
        public uint     m_reserved2;
        public uint     m_reserved3;
        public uint     m_reserved4;
        public string   m_reservedStr1;
        public string   m_reservedStr2;

        public TopologyInfo() : base(3)
        {
        }

        /// <summary>
        /// Reads six reserved values first, then three lists in a fixed order. Each list is a ulong
        /// count followed by that many records.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            ulong       vectorSize;
            bool        result;

            // Clearing the lists first means that deserializing the same instance again replaces
            // the previous snapshot instead of appending to it.
            m_hostRouters.Clear();
            m_endPoints.Clear();
            m_interDomainConnections.Clear();

            // Here the reserved block comes before the lists, which is the opposite of the order
            // in ApprovedConnectionsList.
            result = inputStream.Read(ref m_reserved1);
            result &= inputStream.Read(ref m_reserved2);
            result &= inputStream.Read(ref m_reserved3);
            result &= inputStream.Read(ref m_reserved4);
            result &= inputStream.Read(ref m_reservedStr1);
            result &= inputStream.Read(ref m_reservedStr2);

            // The count is zeroed before each read so that the previous list's count is never
            // carried over.
            vectorSize = 0;
            result &= inputStream.Read(ref vectorSize);
            // With a count of 0 the loop does not run, which leaves the list empty.
            for (ulong i = 0; i < vectorSize; i++)
            {
                HostRouterInfo  hostRouterInfo = new HostRouterInfo();

                // Each element goes through its public Deserialize rather than _Deserialize. Its
                // result is combined into result without stopping the loop.
                result &= hostRouterInfo.Deserialize(inputStream);

                // An element is added even if its own read failed. In that case the overall false
                // result is the only sign of the failure.
                m_hostRouters.Add(hostRouterInfo);
            }

            // Endpoint records follow directly after the last host router record.
            vectorSize = 0;
            result &= inputStream.Read(ref vectorSize);
            for (ulong i = 0; i < vectorSize; i++)
            {
                EndPointInfo  endPointInfo = new EndPointInfo();

                result &= endPointInfo.Deserialize(inputStream);
                
                m_endPoints.Add(endPointInfo);
            }

            // The inter-domain list comes last, so its records are the final bytes this method
            // consumes.
            vectorSize = 0;
            result &= inputStream.Read(ref vectorSize);
            for (ulong i = 0; i < vectorSize; i++)
            {
                InterDomainConnectionInfo   interDomainConnectionInfo = new InterDomainConnectionInfo();

                result &= interDomainConnectionInfo.Deserialize(inputStream);
                
                m_interDomainConnections.Add(interDomainConnectionInfo);
            }

            // Returns true only if every scalar read, every count read and every element read
            // succeeded.
            return (result);
        }
    };

    /// <summary>
    /// The payload of a FirmwareUpdateComplete event. m_status is a uint, which callers cast to the
    /// Status enum.
    /// </summary>
    public class FirmwareUpdateCompleteInfo : IDriverApiData
    {
        public byte[]  m_routeString;
        public uint     m_status;
        public uint     m_bytesWritten;
        public uint     m_imageLength;
        public uint     m_reserved1;
        public uint     m_reserved2;
        public uint     m_reserved3;
        public uint     m_reserved4;
        public string   m_reservedStr1;
        public string   m_reservedStr2;

        /// <summary>
        /// The implicit values run from 0 for Successful to 4 for PowerCycleFailed.
        /// </summary>
        public enum Status
        {
            Successful = 0,
            ImagePrecheckFailed,
            WriteToNvmFailed,
            AuthenticationFailed,
            PowerCycleFailed,
        };

        public FirmwareUpdateCompleteInfo() : base(1)
        {
        }

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return false;
        }

        /// <summary>
        /// The route string identifying the updated device comes first, then the status, the bytes
        /// written and the image length, then the reserved block.
        /// </summary>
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
    };


    /// <summary>
    /// A notification from the driver. A fixed header holds the event code and reserved values,
    /// followed by at most one payload object. Which of the four payload fields is set depends on
    /// m_event.
    /// </summary>
    public class DriverEvent : IDriverApiData
    {
        public Event                        m_event;
        public uint                         m_reserved1;
        public uint                         m_reserved2;
        public uint                         m_reserved3;
        public uint                         m_reserved4;
        public string                       m_reservedStr1;
        public string                       m_reservedStr2;
        public TopologyInfo                 m_topologyInfo;
        public EndPointInfo                 m_endPointInfo;
        public InterDomainConnectionInfo    m_interDomainConnectionInfo;
        public FirmwareUpdateCompleteInfo   m_firmwareUpdateCompleteInfo;

        /// <summary>
        /// Unnamed members continue counting from 6: InterDomainDisconnected is 7,
        /// FirmwareUpdateComplete 8, DeviceSecurityLevelMismatch 9 and DeviceSL2ChallengeFailed 10.
        /// </summary>
        public enum Event
        {
            Unknown = 0,
            TopologyChanged = 1,
            DeviceConnected = 2,
            ApproveDeviceRequired = 3,
            DeviceDisconncted = 4,
            DeviceTunneled = 5,
            InterDomainConnected = 6,
            InterDomainDisconnected,
            FirmwareUpdateComplete,
            DeviceSecurityLevelMismatch,
            DeviceSL2ChallengeFailed
        };

        public DriverEvent() : base(4)
        {
        }

        /// <summary>
        /// First reads the header, then picks the payload type from the event code and deserializes
        /// only that payload.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            bool        result;
            uint        event_;

            // All payload fields are cleared first, so after the call only the field that matches
            // m_event can be non-null, even when the instance is reused.
            m_topologyInfo = null;
            m_endPointInfo = null;
            m_interDomainConnectionInfo = null;
            m_firmwareUpdateCompleteInfo = null;

            // The code is read as a raw uint and then cast. Any value is accepted by the cast,
            // including values that have no named member.
            event_ = 0;
            result = inputStream.Read(ref event_);
            m_event = (Event)event_;

            result &= inputStream.Read(ref m_reserved1);
            result &= inputStream.Read(ref m_reserved2);
            result &= inputStream.Read(ref m_reserved3);
            result &= inputStream.Read(ref m_reserved4);
            result &= inputStream.Read(ref m_reservedStr1);
            result &= inputStream.Read(ref m_reservedStr2);

            // If the header fails, the payload is not attempted at all, and every payload field
            // stays null.
            if (!result)
            {
                return false;
            }

            // For example, a code of 3 maps to ApproveDeviceRequired, which takes the EndPointInfo
            // branch. A code of 8 maps to FirmwareUpdateComplete, which reads a
            // FirmwareUpdateCompleteInfo.
            switch (m_event)
            {
                case Event.TopologyChanged:
                    m_topologyInfo = new TopologyInfo();
                    return m_topologyInfo.Deserialize(inputStream);

                // These six device events all carry the same EndPointInfo payload, so only
                // m_endPointInfo gets set.
                case Event.DeviceConnected:
                case Event.ApproveDeviceRequired:
                case Event.DeviceDisconncted:
                case Event.DeviceTunneled:
                case Event.DeviceSecurityLevelMismatch:
                case Event.DeviceSL2ChallengeFailed:
                    m_endPointInfo = new EndPointInfo();
                    return m_endPointInfo.Deserialize(inputStream);

                // Both connect and disconnect carry an InterDomainConnectionInfo.
                case Event.InterDomainConnected:
                case Event.InterDomainDisconnected:
                    m_interDomainConnectionInfo = new InterDomainConnectionInfo();
                    return m_interDomainConnectionInfo.Deserialize(inputStream);
                    
                case Event.FirmwareUpdateComplete:
                    m_firmwareUpdateCompleteInfo = new FirmwareUpdateCompleteInfo();
                    return m_firmwareUpdateCompleteInfo.Deserialize(inputStream);
                    
                // Unknown (0), and any code outside the named ones, leaves all payloads null and
                // returns false, even though the header was read successfully.
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Base class for per-device requests that are only sent. Its serialized form starts with the
    /// request type as a uint, followed by the target route string.
    /// </summary>
    public class DeviceApiData : IDriverApiData
    {
        public enum Type
        {
            /// <summary>
            /// Its implicit value is 0, which is the number written as the leading uint.
            /// </summary>
            PciDeviceConnectionConfig,
        }

        public byte[]   m_routeString;
        /// <summary>
        /// Subclasses set this in their constructors. If one did not, the default value 0 would be
        /// written.
        /// </summary>
        protected Type  m_type;

        public DeviceApiData(uint version) : base(version)
        {
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }

        /// <summary>
        /// Writes the common prefix. Subclasses call it first and then append their own fields.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return  outputStream.Write((uint)m_type) &
                    outputStream.WriteField(m_routeString);
        }
    }

    /// <summary>
    /// Sends the user's approval decision for a device. It is keyed by the unique ID and connection
    /// ID reported in EndPointInfo.
    /// </summary>
    public class ApprovePciDeviceConnectionData : DeviceApiData
    {
        public byte[]   m_uniqueID;
        public byte     m_ConnectionID;
        /// <summary>
        /// The implicit values are Rejected 0, ApprovedOnce 1, ApprovedAlways 2 and
        /// ApprovedAlwaysAddToPreBoot 3. The chosen value is written as a uint.
        /// </summary>
        public enum ApprovalTypes
        {
            Rejected,
            ApprovedOnce,
            ApprovedAlways,
            ApprovedAlwaysAddToPreBoot
        };
        public ApprovalTypes    m_approvalType;
        public uint             m_reserved1;
        public uint             m_reserved2;
        public uint             m_reserved3;
        public uint             m_reserved4;
        /// <summary>
        /// Request types set the reserved strings to a fixed text, so they are non-null when
        /// written. Receive-only types leave theirs null until they are read.
        /// </summary>
        public string           m_reservedStr1    = "Reserved";
        public string           m_reservedStr2    = "Reserved";

        public ApprovePciDeviceConnectionData() : base(3)
        {
            // Selects the request type that DeviceApiData._Serialize writes ahead of the route
            // string.
            m_type = Type.PciDeviceConnectionConfig;
        }

        /// <summary>
        /// The resulting wire order is type, route string, unique ID, connection ID byte, approval
        /// type as a uint, and then the reserved block.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return  base._Serialize(outputStream) &
                    outputStream.WriteField(m_uniqueID) &
                    outputStream.Write(m_ConnectionID) &
                    outputStream.Write((uint)m_approvalType) &
                    outputStream.Write(m_reserved1) &
                    outputStream.Write(m_reserved2) &
                    outputStream.Write(m_reserved3) &
                    outputStream.Write(m_reserved4) &
                    outputStream.Write(m_reservedStr1) &
                    outputStream.Write(m_reservedStr2);
        }
    }

    /// <summary>
    /// A send-only request that names the approved device to remove by its unique ID. _Deserialize
    /// always reports false.
    /// </summary>
    public class RemoveApprovedConnectionFromAcl : IDriverApiData
    {
        public byte[]   m_uniqueID;
        public uint     m_reserved1;
        public uint     m_reserved2;
        public uint     m_reserved3;
        public uint     m_reserved4;
        public string   m_reservedStr1    = "Reserved";
        public string   m_reservedStr2    = "Reserved";

        public RemoveApprovedConnectionFromAcl() : base(1)
        {
        }


        /// <summary>
        /// Whatever the base writes comes before the unique ID, followed by the reserved block.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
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
    /// One entry in an ApprovedConnectionsList: a device's unique ID, its names, and whether it is
    /// in the pre-boot list.
    /// </summary>
    public class ApprovedConnectionInfo : IDriverApiData
    {
        public byte[]   m_uniqueID;
        public string   m_modelName;
        public string   m_vendorName;
        public bool     m_inPreBoot;
        public uint     m_reserved1;
        public uint     m_reserved2;
        public uint     m_reserved3;
        public uint     m_reserved4;
        public string   m_reservedStr1;
        public string   m_reservedStr2;

        public ApprovedConnectionInfo() : base(2)
        {
        }

        /// <summary>
        /// The unique ID is read as a byte vector first, then the names, the pre-boot flag and the
        /// reserved block.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return  inputStream.ReadByteVector(ref m_uniqueID) &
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


    /// <summary>
    /// The ACL as returned by the driver. It is a count-prefixed list of ApprovedConnectionInfo
    /// followed by a reserved block.
    /// </summary>
    public class ApprovedConnectionsList : IDriverApiData
    {
        public List<ApprovedConnectionInfo> m_approvedConnections = new List<ApprovedConnectionInfo>();

        public uint     m_reserved1;
        public uint     m_reserved2;
        public uint     m_reserved3;
        public uint     m_reserved4;
        public string   m_reservedStr1;
        public string   m_reservedStr2;

        public ApprovedConnectionsList() : base(1)
        {
        }

        /// <summary>
        /// Unlike TopologyInfo, this reads the list before the reserved values. The order must
        /// match what the driver writes.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            ulong       vectorSize;
            bool        result;

            result = true;
            // Clearing the list means that re-reading into the same instance replaces the list
            // rather than appending to it.
            m_approvedConnections.Clear();

            vectorSize = 0;
            // The ulong count decides how many entries follow. A count of 0 yields an empty list.
            result &= inputStream.Read(ref vectorSize);
            for (ulong i = 0; i < vectorSize; i++)
            {
                ApprovedConnectionInfo  approvedConnection = new ApprovedConnectionInfo();

                // A failing entry still gets added. Its failure only turns the returned result
                // false.
                result &= approvedConnection.Deserialize(inputStream);

                m_approvedConnections.Add(approvedConnection);
            }

            // The reserved block is read only after the last list entry.
            result &= inputStream.Read(ref m_reserved1);
            result &= inputStream.Read(ref m_reserved2);
            result &= inputStream.Read(ref m_reserved3);
            result &= inputStream.Read(ref m_reserved4);
            result &= inputStream.Read(ref m_reservedStr1);
            result &= inputStream.Read(ref m_reservedStr2);

            return (result);
        }
    };

    /// <summary>
    /// A send-only request that carries the target route string, a flag to skip pre-checks, and the
    /// whole firmware image.
    /// </summary>
    public class FirmwareUpdateInfo : IDriverApiData
    {
        public byte[]   m_routeString;
        public bool     m_skipPreChecks;
        public uint     m_reserved1;
        public uint     m_reserved2;
        public uint     m_reserved3;
        public uint     m_reserved4;
        public byte[]   m_image;
        /// <summary>
        /// These strings are written before the image. The image is the last field on the wire.
        /// </summary>
        public string   m_reservedStr1    = "Reserved";
        public string   m_reservedStr2    = "Reserved";

        public FirmwareUpdateInfo() : base(2)
        {
        }

        /// <summary>
        /// The image is written at the end, after the reserved strings, even though it is declared
        /// before them.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return  outputStream.WriteField(m_routeString) &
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

    public class FirmwareUpdateStatusInput : IDriverApiData
    {
        public byte[]   m_routeString;

        public FirmwareUpdateStatusInput() : base(1)
        {
        }

        /// <summary>
        /// The whole request is just the route string of the device whose update progress is being
        /// queried.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return  outputStream.WriteField(m_routeString);
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }
    }

    /// <summary>
    /// The driver's progress reply for a firmware update. m_state is a uint that callers cast to
    /// State, and bytes written against image length gives the progress. It is receive-only.
    /// </summary>
    public class FirmwareUpdateStatusOutput : IDriverApiData
    {
        public enum State
        {
            Idle = 0,
            WritingToNvm,
            Authenticating,
            PowerCycling,
            Error,
            AuthenticationError,
        };

        public byte[]  m_routeString;
        public uint     m_state;
        public uint     m_bytesWritten;
        public uint     m_imageLength;

        public FirmwareUpdateStatusOutput() : base(2)
        {
        }

        /// <summary>
        /// The reply has no reserved block: it is the route string, state, bytes written and image
        /// length, in that order.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return inputStream.ReadByteVector(ref m_routeString) &
                    inputStream.Read(ref m_state) &
                    inputStream.Read(ref m_bytesWritten) &
                    inputStream.Read(ref m_imageLength);
        }

        /// <summary>
        /// This type is only read, so writing it always returns false.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return false;
        }
    };

    /// <summary>
    /// Describes an I2C read request: a target route string, port, offset and length. It can be
    /// both written and read, in the same field order.
    /// </summary>
    public class I2cAccessIoctlReadInputData : IDriverApiData
    {
        public byte[]   m_routeString;
        public uint     m_port;
        public uint     m_offset;
        public uint     m_length;
        public uint     m_reserved1;
        public uint     m_reserved2;
        public uint     m_reserved3;
        public uint     m_reserved4;
        public string   m_reservedStr1   = "Reserved";
        public string   m_reservedStr2   = "Reserved";

        public I2cAccessIoctlReadInputData() : base(1)
        {
        }


        /// <summary>
        /// The field order here must stay identical to _Deserialize below, so that a value written
        /// and then read back round-trips.
        /// </summary>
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

        /// <summary>
        /// Mirrors _Serialize field for field. The route string is read as a byte vector.
        /// </summary>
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
