/*
 * Holds the version 7.6 data shapes of a driver API, along with the code that reads them from
 * DriverApiInputStream or writes them to DriverApiOutputStream. Each type overrides _Deserialize
 * and/or _Serialize to handle its fields one after another, so the call order in those methods is
 * the byte layout and must match the other side exactly. Steps are chained with &=, which does not
 * short-circuit. Every step therefore runs, and the method reports false if any one failed.
 * Container types build nested objects and call their Deserialize, while requests derived from
 * DeviceApiData write a shared type tag and route string first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using tbt_drivers_api;

namespace tbt_drivers_api_7_6
{
    /// <summary>
    /// Sequential layout with Pack = 1 keeps declared fields in declaration order with no alignment
    /// padding, so a byte image of this object has no gaps between fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class DriverApiVersion_7_6 : DriverApiVersion
    {
        /// <summary>
        /// The expected version pair: IsCompatible compares the major and minor fields that come
        /// from the base type against these two values.
        /// </summary>
        public static uint MAJOR_API_VERSION = 7;
        public static uint MINOR_API_VERSION = 6;

        /// <summary>
        /// Returns true only on an exact match of both parts. For example, 7.6 passes, but 7.5 and
        /// 7.7 both fail, because there is no range or backward-compatibility check.
        /// </summary>
        public bool IsCompatible()
        {
            if( major == MAJOR_API_VERSION && minor == MINOR_API_VERSION)
            {
                return true;
            }

            return false;
        }
    };

    /// <summary>
    /// Converts between byte arrays and marshalable structures by way of a temporary unmanaged
    /// buffer sized by Marshal.SizeOf&lt;T&gt;.
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// Copies exactly Marshal.SizeOf&lt;T&gt;() bytes from the start of arr into unmanaged
        /// memory, then builds a T from them. If arr is shorter than that size, Marshal.Copy
        /// throws; trailing bytes past the size are ignored. For a T of size 8, a 12-byte array
        /// yields a value built from its first 8 bytes.
        /// </summary>
        public static T ByteArrayToStructure<T>(byte[] arr)
        {
            int size = Marshal.SizeOf<T>();
            IntPtr ptrAlloc = Marshal.AllocHGlobal(size);
            try
            {
                // The copy must finish before PtrToStructure reads the buffer, because the freshly
                // allocated memory holds no defined contents until then.
                Marshal.Copy(arr, 0, ptrAlloc, size);
                return Marshal.PtrToStructure<T>(ptrAlloc);
            }
            finally
            {
                // Runs whether the copy or the conversion succeeded or threw, so the unmanaged
                // buffer is released on every path out of the try block.
                Marshal.FreeHGlobal(ptrAlloc);
            }
        }

        /// <summary>
        /// Reverse of ByteArrayToStructure: marshals obj into an unmanaged buffer of the computed
        /// size, then copies that buffer into a new managed array of exactly that length.
        /// </summary>
        public static byte[] StructureToByteArray<T>(T obj)
        {
            int size = Marshal.SizeOf<T>();
            byte[] arr = new byte[size];

            IntPtr ptrAlloc = Marshal.AllocHGlobal(size);
            // fDeleteOld is false because the buffer was just allocated and holds no earlier
            // structure whose embedded references would need freeing first.
            Marshal.StructureToPtr(obj, ptrAlloc, false);
            Marshal.Copy(ptrAlloc, arr, 0, size);
            Marshal.FreeHGlobal(ptrAlloc);

            return arr;
        }
    }

    /// <summary>
    /// Read-only description of the driver and its host controller; its fields are filled only by
    /// _Deserialize.
    /// </summary>
    public class DeviceInfo : IDriverApiData
    {
        /// <summary>
        /// Passes 3 to the base constructor, which fills the same slot TopologyNodeInfo fills from
        /// its dataVersion parameter.
        /// </summary>
        public DeviceInfo() : base(3)
        {

        }

        /// <summary>
        /// Writing this type is not supported: the method returns false without touching the
        /// stream.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return false;
        }

        /// <summary>
        /// Reads 27 fields in exactly the order of the calls below. The Read overload is chosen by
        /// C# from each field's declared type, so reordering a line or changing a field's type
        /// changes the expected byte layout. A failed read does not stop the later reads, and the
        /// result is true only if all 27 succeeded.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            bool success  = inputStream.Read(ref m_driverVersion     );
            success      &= inputStream.Read(ref m_driverBuildTime   );
            success      &= inputStream.Read(ref m_driverBuildDate   );
            // Strings, uints and bools are interleaved here, so each read must use the same type
            // that the sender wrote at that position.
            success      &= inputStream.Read(ref m_driverBuildGitHash);
            success      &= inputStream.Read(ref m_driverBuildConfiguration);
            success      &= inputStream.Read(ref m_driverBuildPlatform);
            success      &= inputStream.Read(ref m_hostControllerName);
            success      &= inputStream.Read(ref m_hostControllerDeviceId);
            success      &= inputStream.Read(ref m_busDeviceFunction);
            success      &= inputStream.Read(ref m_numberOfPorts);
            success      &= inputStream.Read(ref m_thunderboltGeneration);
            success      &= inputStream.Read(ref m_inSafeMode);
            success      &= inputStream.Read(ref m_hostRouterInfoValid);
            success      &= inputStream.Read(ref m_firmwareVersion);
            success      &= inputStream.Read(ref m_ProtocolVersion);
            success      &= inputStream.Read(ref m_hostSupportsExternalGPU);
            success      &= inputStream.Read(ref m_RTD3State);
            success      &= inputStream.Read(ref m_nativeEnabled);
            success      &= inputStream.Read(ref m_preBootSupported);
            success      &= inputStream.Read(ref m_NumBootAcl);
            success      &= inputStream.Read(ref m_securityLevel);
            success      &= inputStream.Read(ref m_initializing);
            success      &= inputStream.Read(ref m_numOpenedDriverHandles);
            success      &= inputStream.Read(ref m_flags);
            // Reserved values are still read so that the stream position stays in step with the
            // data that follows.
            success      &= inputStream.Read(ref m_reserved4);
            success      &= inputStream.Read(ref m_reservedStr1);
            success      &= inputStream.Read(ref m_reservedStr2);

            return success;
        }

        /// <summary>
        /// Bit values that can be combined. For example, 3 means AutoConnectEnabled together with
        /// kernelDmaProtectionEnabled, and 6 means both kernel DMA bits. The code here never
        /// converts m_flags to this enum.
        /// </summary>
        [Flags]
        public enum DeviceInfoFlags
        {
            AutoConnectEnabled         = 1,
            kernelDmaProtectionEnabled = 2,
            kernelDmaProtectionInfoValid = 4,
        };

        public string     m_driverVersion;
        public string     m_driverBuildTime;
        public string     m_driverBuildDate;
        public string     m_driverBuildGitHash;
        public string     m_driverBuildConfiguration;
        public string     m_driverBuildPlatform;
        public string     m_hostControllerName;
        public uint       m_hostControllerDeviceId;
        public string     m_busDeviceFunction;
        public uint       m_numberOfPorts;
        public uint       m_thunderboltGeneration;
        public bool       m_inSafeMode;
        public bool       m_hostRouterInfoValid;
        public string     m_firmwareVersion;
        public uint       m_ProtocolVersion;
        public bool       m_hostSupportsExternalGPU;
        public uint       m_RTD3State;
        public bool       m_nativeEnabled;
        public bool       m_preBootSupported;
        public uint       m_NumBootAcl;
        public uint       m_securityLevel;
        public uint       m_initializing;
        public uint       m_numOpenedDriverHandles;
        public uint       m_flags;
        public uint       m_reserved4;
        public string     m_reservedStr1;
        public string     m_reservedStr2;
    };

    /// <summary>
    /// Common base of the three topology node kinds; every derived node starts with the route
    /// string and node type read here.
    /// </summary>
    public class TopologyNodeInfo : IDriverApiData
    {
        /// <summary>
        /// Unlike most types in this file, this one takes its version from the caller, so each
        /// derived node passes its own value (5, 5 and 4 below).
        /// </summary>
        public TopologyNodeInfo(uint dataVersion) : base(dataVersion)
        {
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            bool success;

            // The route string comes first as a byte vector, then the node type. Derived classes
            // call this method before reading their own fields, so these two always lead a node's
            // data.
            success      = inputStream.ReadByteVector(ref m_routeString);
            success     &= inputStream.Read(ref m_nodeType);

            return success;
        }

        /// <summary>
        /// Kept as a raw uint; nothing here maps it to a kind or checks it against the derived
        /// class that read it.
        /// </summary>
        public uint    m_nodeType;
        public byte[]  m_routeString;
    }


    /// <summary>
    /// Host router record: the base route string and node type, followed by the router's own
    /// fields.
    /// </summary>
    public class HostRouterInfo : TopologyNodeInfo
    {
        public HostRouterInfo() : base(5)
        {
        }

        /// <summary>
        /// Reads the base fields first, then 17 more in fixed order. Several names match DeviceInfo
        /// but have narrower types here: m_preBootSupported and m_ProtocolVersion are bytes, not
        /// bool and uint. A different Read overload is therefore used for each, and the two layouts
        /// are not interchangeable.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            bool success = base._Deserialize(inputStream);
            success     &= inputStream.Read(ref m_deviceId);
            success     &= inputStream.Read(ref m_hostSupportsExternalGPU);
            success     &= inputStream.Read(ref m_RTD3Capable);
            success     &= inputStream.Read(ref m_nativeEnabled);
            success     &= inputStream.Read(ref m_preBootSupported);
            success     &= inputStream.Read(ref m_ProtocolVersion);
            success     &= inputStream.Read(ref m_NumBootAcl);
            success     &= inputStream.Read(ref m_securityLevel);
            // The NVM major and minor versions are read as two separate bytes, one after the
            // other.
            success     &= inputStream.Read(ref m_NvmMajorVersion);
            success     &= inputStream.Read(ref m_NvmMinorVersion);
            success     &= inputStream.Read(ref m_AllowOnly1stDepthUsbDevice);
            // The four reserved uints and two reserved strings close the record. Inside
            // TopologyInfo's list they must be consumed, so that the next record starts at the
            // right place.
            success     &= inputStream.Read(ref m_reserved1);
            success     &= inputStream.Read(ref m_reserved2);
            success     &= inputStream.Read(ref m_reserved3);
            success     &= inputStream.Read(ref m_reserved4);
            success     &= inputStream.Read(ref m_reservedStr1);
            success     &= inputStream.Read(ref m_reservedStr2);

            return success;
        }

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
    }

    /// <summary>
    /// End-point device record: the base route string and node type, followed by the device's own
    /// fields.
    /// </summary>
    public class EndPointInfo : TopologyNodeInfo
    {
        /// <summary>
        /// Values count from 0 in declaration order: Connected is 0, Tunneled is 4 and Error is 7.
        /// m_state is a raw uint, so values above 7 have no named member.
        /// </summary>
        public enum State
        {
            Connected,
            UpstreamNotTunneled,
            WaitingForUserApproval,
            Tunneling,
            Tunneled,
            Rejected,
            UpdatingFirmware,
            Error,
        };

        public EndPointInfo() : base(5)
        {
        }

        /// <summary>
        /// Reads the base fields first, then 31 more. m_uniqueID is the only byte vector among them
        /// and goes through ReadByteVector rather than Read.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            bool success = base._Deserialize(inputStream);
            success     &= inputStream.Read(ref m_modelName);
            success     &= inputStream.Read(ref m_vendorName);
            success     &= inputStream.Read(ref m_DeviceCertifiedForWindows);
            success     &= inputStream.Read(ref m_LinkAggregated);
            success     &= inputStream.Read(ref m_FirstDepthDevice);
            success     &= inputStream.Read(ref m_LaneSpeed20G);
            // The unique ID sits between the lane-speed flag and the connection ID; moving it
            // would shift every field read after it.
            success     &= inputStream.ReadByteVector(ref m_uniqueID);
            success     &= inputStream.Read(ref m_ConnectionID);
            success     &= inputStream.Read(ref m_Approved);
            success     &= inputStream.Read(ref m_Rejected);
            success     &= inputStream.Read(ref m_Boot);
            success     &= inputStream.Read(ref m_DeviceRejectionReason);
            // Vendor and model IDs are ushort, so the ushort overload of Read is used for both.
            success     &= inputStream.Read(ref m_vendorId);
            success     &= inputStream.Read(ref m_modelId);
            success     &= inputStream.Read(ref m_controllerNum);
            success     &= inputStream.Read(ref m_numOfControllers);
            success     &= inputStream.Read(ref m_RTD3Supported);
            success     &= inputStream.Read(ref m_externalGpu);
            success     &= inputStream.Read(ref m_deviceId);
            success     &= inputStream.Read(ref m_nvmVersion);
            // State, ACL membership, power and security level are all read as uint; the State enum
            // above names the values of m_state.
            success     &= inputStream.Read(ref m_state);
            success     &= inputStream.Read(ref m_isInAcl);
            success     &= inputStream.Read(ref m_devicePower);
            success     &= inputStream.Read(ref m_securityLevel);
            success     &= inputStream.Read(ref m_isUpdatable);
            success     &= inputStream.Read(ref m_reserved1);
            success     &= inputStream.Read(ref m_reserved2);
            success     &= inputStream.Read(ref m_reserved3);
            success     &= inputStream.Read(ref m_reserved4);
            success     &= inputStream.Read(ref m_reservedStr1);
            success     &= inputStream.Read(ref m_reservedStr2);

            return success;
        }

        public string    m_modelName;
        public string    m_vendorName;
        public bool      m_DeviceCertifiedForWindows;
        public bool      m_LinkAggregated;
        public bool      m_FirstDepthDevice;
        public bool      m_LaneSpeed20G;
        public byte[]    m_uniqueID;
        public byte      m_ConnectionID;
        public bool      m_Approved;
        public bool      m_Rejected;
        public bool      m_Boot;
        public byte      m_DeviceRejectionReason;
        public ushort    m_vendorId;
        public ushort    m_modelId;
        public byte      m_controllerNum;
        public byte      m_numOfControllers;
        public bool      m_RTD3Supported;
        public bool      m_externalGpu;
        public string    m_deviceId;
        public string    m_nvmVersion;
        public uint      m_state;
        public uint      m_isInAcl;
        public uint      m_devicePower;
        public uint      m_securityLevel;
        public bool      m_isUpdatable;
        public uint      m_reserved1;
        public uint      m_reserved2;
        public uint      m_reserved3;
        public uint      m_reserved4;
        public string    m_reservedStr1;
        public string    m_reservedStr2;
    };

    /// <summary>
    /// Connection to another host domain: route strings and unique IDs for both local and remote
    /// sides, plus state and the remote host name.
    /// </summary>
    public class InterDomainConnectionInfo : TopologyNodeInfo
    {
        /// <summary>
        /// Idle is pinned to 0 and the rest follow: InHandshake 1, LoggedOut 2, Authenticating 3,
        /// Connected 4, Error 5. m_state holds the raw number.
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

        /// <summary>
        /// Passes 4, unlike the 5 passed by the other two node kinds.
        /// </summary>
        public InterDomainConnectionInfo() : base(4)
        {
        }

        /// <summary>
        /// Reads the base fields, then three flags, then four byte vectors in this order: remote
        /// host unique ID, local host unique ID, local route, remote route. Note that the
        /// local/remote order flips between the IDs and the route strings. State, host name and the
        /// reserved block come last.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            bool success = base._Deserialize(inputStream);
            success     &= inputStream.Read(ref m_approveRequired);
            success     &= inputStream.Read(ref m_LinkAggregated);
            success     &= inputStream.Read(ref m_LaneSpeed20G);
            success     &= inputStream.ReadByteVector(ref m_RemoteHostRouterUniqueID);
            success     &= inputStream.ReadByteVector(ref m_LocalHostRouterUniqueID);
            success     &= inputStream.ReadByteVector(ref m_LocalRouteString);
            success     &= inputStream.ReadByteVector(ref m_RemoteRouteString);
            success     &= inputStream.Read(ref m_state);
            success     &= inputStream.Read(ref m_remoteHostName);
            success     &= inputStream.Read(ref m_reserved1);
            success     &= inputStream.Read(ref m_reserved2);
            success     &= inputStream.Read(ref m_reserved3);
            success     &= inputStream.Read(ref m_reserved4);
            success     &= inputStream.Read(ref m_reservedStr1);
            success     &= inputStream.Read(ref m_reservedStr2);

            return success;
        }

        public bool      m_approveRequired;
        public bool      m_LinkAggregated;
        public bool      m_LaneSpeed20G;
        public byte[]    m_RemoteHostRouterUniqueID;
        public byte[]    m_LocalHostRouterUniqueID;
        public byte[]    m_LocalRouteString;
        public byte[]    m_RemoteRouteString;
        public uint      m_state;
        public string    m_remoteHostName;
        public uint      m_reserved1;
        public uint      m_reserved2;
        public uint      m_reserved3;
        public uint      m_reserved4;
        public string    m_reservedStr1;
        public string    m_reservedStr2;
    };

    /// <summary>
    /// Snapshot of the whole topology: a reserved header followed by three counted lists of nodes.
    /// </summary>
    public class TopologyInfo : IDriverApiData
    {
        public TopologyInfo() : base(3)
        {
        }

        /// <summary>
        /// Reads the six reserved values first. Then, for host routers, end points and inter-domain
        /// connections in turn, it reads a 64-bit count followed by that many records.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            // Clearing first makes a repeated call replace the lists instead of appending to the
            // previous snapshot.
            m_hostRouters.Clear();
            m_endPoints.Clear();
            m_interDomainConnections.Clear();

            bool success  = inputStream.Read(ref m_reserved1);
            success      &= inputStream.Read(ref m_reserved2);
            success      &= inputStream.Read(ref m_reserved3);
            success      &= inputStream.Read(ref m_reserved4);
            success      &= inputStream.Read(ref m_reservedStr1);
            success      &= inputStream.Read(ref m_reservedStr2);

            // With 2 host routers, 3 end points and no connections, the stream holds: 2, two host
            // records, 3, three end-point records, 0.
            ulong vectorSize = 0;
            success  &= inputStream.Read(ref vectorSize);
            // The loop counter is a ulong, matching the ulong count, so the comparison never
            // narrows.
            for(ulong i = 0; i < vectorSize; ++i)
            {
                HostRouterInfo info = new HostRouterInfo();
                // Each record goes through its Deserialize rather than _Deserialize directly. It
                // is appended even when that call fails: success turns false, but the list still
                // grows by one and reading continues from the current stream position.
                success             &= info.Deserialize(inputStream);
                m_hostRouters.Add(info);
            }

            // Reset before the next count read so this list's count starts from 0 rather than the
            // host router count.
            vectorSize = 0;
            success  &= inputStream.Read(ref vectorSize);
            for(ulong i = 0; i < vectorSize; ++i)
            {
                EndPointInfo info = new EndPointInfo();
                success           &= info.Deserialize(inputStream);
                m_endPoints.Add(info);
            }

            // Same pattern for the third list: reset, read the count, then read that many
            // InterDomainConnectionInfo records.
            vectorSize = 0;
            success  &= inputStream.Read(ref vectorSize);
            for(ulong i = 0; i < vectorSize; ++i)
            {
                InterDomainConnectionInfo info = new InterDomainConnectionInfo();
                success                        &= info.Deserialize(inputStream);
                m_interDomainConnections.Add(info);
            }

            return success;
        }

        public List<HostRouterInfo>             m_hostRouters             = new List<HostRouterInfo>();
        public List<EndPointInfo>               m_endPoints               = new List<EndPointInfo>();
        public List<InterDomainConnectionInfo>  m_interDomainConnections  = new List<InterDomainConnectionInfo>();
        public uint                             m_reserved1               = 0;
        public uint                             m_reserved2               = 0;
        public uint                             m_reserved3               = 0;
        public uint                             m_reserved4               = 0;
        public string                           m_reservedStr1;
        public string                           m_reservedStr2;
    };

    /// <summary>
    /// Result of a firmware update for the node at m_routeString. Like DeviceInfo, it is read-only.
    /// </summary>
    public class FirmwareUpdateCompleteInfo : IDriverApiData
    {
        /// <summary>
        /// Successful is 0, then ImagePrecheckFailed 1, WriteToNvmFailed 2, AuthenticationFailed 3,
        /// PowerCycleFailed 4. m_status carries the raw value.
        /// </summary>
        public enum Status
        {
            Successful = 0,
            ImagePrecheckFailed,
            WriteToNvmFailed,
            AuthenticationFailed,
            PowerCycleFailed
        };

        public FirmwareUpdateCompleteInfo() : base(1)
        {
        }

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return false;
        }

        /// <summary>
        /// Reads the route string, raw status, bytes written and image length, then the reserved
        /// block.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            bool success = inputStream.ReadByteVector(ref m_routeString);
            success     &= inputStream.Read(ref m_status);
            success     &= inputStream.Read(ref m_bytesWritten);
            success     &= inputStream.Read(ref m_imageLength);
            success     &= inputStream.Read(ref m_reserved1);
            success     &= inputStream.Read(ref m_reserved2);
            success     &= inputStream.Read(ref m_reserved3);
            success     &= inputStream.Read(ref m_reserved4);
            success     &= inputStream.Read(ref m_reservedStr1);
            success     &= inputStream.Read(ref m_reservedStr2);

            return success;
        }

        public byte[]   m_routeString;
        public uint     m_status;
        public uint     m_bytesWritten;
        public uint     m_imageLength;
        public uint     m_reserved1;
        public uint     m_reserved2;
        public uint     m_reserved3;
        public uint     m_reserved4;
        public string   m_reservedStr1;
        public string   m_reservedStr2;
    };

    /// <summary>
    /// Notification read from the driver: an event code and reserved header, then at most one
    /// payload whose type depends on the code.
    /// </summary>
    public class DriverEvent : IDriverApiData
    {
        /// <summary>
        /// Numbers are fixed explicitly because they are compared with the uint read from the
        /// stream. Unknown (0) and any unlisted value fall to the default case.
        /// </summary>
        public enum Event
        {
            Unknown                   = 0,
            TopologyChanged           = 1,
            DeviceConnected           = 2,
            ApproveDeviceRequired     = 3,
            DeviceDisconncted         = 4,
            DeviceTunneled            = 5,
            InterDomainConnected      = 6,
            InterDomainDisconnected   = 7,
            FirmwareUpdateComplete    = 8,
            DeviceSecurityLevelMismatch = 9,
            DeviceSL2ChallengeFailed    = 10
        };

        public DriverEvent() : base(4)
        {
        }

        /// <summary>
        /// All four payload references are nulled first so a reused object never keeps the payload
        /// of an earlier event. After the call, at most one of them is non-null.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            m_topologyInfo                 = null;
            m_endPointInfo                 = null;
            m_interDomainConnectionInfo    = null;
            m_firmwareUpdateCompleteInfo   = null;

            uint eventType                 = 0;
            bool success                   = inputStream.Read(ref eventType);
            // Casting any uint to Event succeeds in C#. A value such as 42 becomes an unnamed
            // Event and is handled by the default branch.
            m_event                        = (Event)eventType;

            // The reserved header is read for every event before the payload, so the payload
            // always starts right after the second reserved string.
            success                       &= inputStream.Read(ref m_reserved1);
            success                       &= inputStream.Read(ref m_reserved2);
            success                       &= inputStream.Read(ref m_reserved3);
            success                       &= inputStream.Read(ref m_reserved4);
            success                       &= inputStream.Read(ref m_reservedStr1);
            success                       &= inputStream.Read(ref m_reservedStr2);

            // When any header read failed, the method returns here, so no payload object is
            // created.
            if(!success)
            {
                return false;
            }

            // Chooses the payload from the code: topology for TopologyChanged, end-point data for
            // the six device-related codes, inter-domain data for the two inter-domain codes, and
            // the firmware result for FirmwareUpdateComplete. The payload's own result becomes the
            // method's result.
            switch(m_event)
            {
                case Event.TopologyChanged:
                {
                    m_topologyInfo = new TopologyInfo();
                    return m_topologyInfo.Deserialize(inputStream);
                }
                case Event.DeviceConnected:
                case Event.ApproveDeviceRequired:
                case Event.DeviceDisconncted:
                case Event.DeviceTunneled:
                case Event.DeviceSecurityLevelMismatch:
                case Event.DeviceSL2ChallengeFailed:
                {
                    m_endPointInfo = new EndPointInfo();
                    return m_endPointInfo.Deserialize(inputStream);
                }
                case Event.InterDomainConnected:
                case Event.InterDomainDisconnected:
                {
                    m_interDomainConnectionInfo = new InterDomainConnectionInfo();
                    return m_interDomainConnectionInfo.Deserialize(inputStream);
                }
                case Event.FirmwareUpdateComplete:
                {
                    m_firmwareUpdateCompleteInfo = new FirmwareUpdateCompleteInfo();
                    return m_firmwareUpdateCompleteInfo.Deserialize(inputStream);
                }
                // Unknown and unlisted codes return false even though the header was read
                // successfully; no payload is set.
                default:
                {
                    return false;
                }
            }
        }

        public Event                         m_event;
        public uint                          m_reserved1;
        public uint                          m_reserved2;
        public uint                          m_reserved3;
        public uint                          m_reserved4;
        public string                        m_reservedStr1;
        public string                        m_reservedStr2;
        public TopologyInfo                  m_topologyInfo              = null;
        public EndPointInfo                  m_endPointInfo              = null;
        public InterDomainConnectionInfo     m_interDomainConnectionInfo = null;
        /// <summary>
        /// Like the three fields above, this is null unless the last deserialized event selected
        /// it.
        /// </summary>
        public FirmwareUpdateCompleteInfo    m_firmwareUpdateCompleteInfo;
    };

    // **********************************************************************************************************************
    //                              Security related
    // **********************************************************************************************************************

    public class DeviceApiData : IDriverApiData
    {
        /// <summary>
        /// The tag is written first by _Serialize so the receiver can tell which request follows: 0
        /// for PCI device connection approval, 1 for inter-domain connection control.
        /// </summary>
        public enum Type
        {
            PciDeviceConnectionConfig = 0,   //!< ApprovePciDeviceConnectionData
            InterDomainConnectionControl = 1
        }

        /// <summary>
        /// The version comes from the subclass: 3 for ApprovePciDeviceConnectionData and 1 for
        /// InterDomainConnectionControlData.
        /// </summary>
        public DeviceApiData(uint version) : base(version)
        {
        }

        /// <summary>
        /// Requests of this family are write-only; reading returns false without touching the
        /// stream.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }

        /// <summary>
        /// Writes the type tag as a uint, then the route string. Subclasses call this first, so
        /// every request in this family begins with tag then route.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            bool success  = outputStream.Write((uint)m_type);
            success      &= outputStream.WriteField( m_routeString);

            return success;
        }

        public byte[]       m_routeString;
        /// <summary>
        /// Protected and set in subclass constructors. If a subclass leaves it unset, it holds 0,
        /// which is PciDeviceConnectionConfig.
        /// </summary>
        protected Type      m_type;
    };

    /// <summary>
    /// Approves or rejects a PCI device connection identified by its unique ID and connection ID.
    /// </summary>
    public class ApprovePciDeviceConnectionData : DeviceApiData
    {
        /// <summary>
        /// The approval level is written as a uint: 0 rejects, and 1 to 3 approve with the
        /// persistence described by the inline notes.
        /// </summary>
        public enum ApprovalTypes
        {
            Rejected = 0,                   //!< device not approved
            ApprovedOnce = 1,               //!< aproved to be used once
            ApprovedAlways = 2,             //!< aproved and added to ACL
            ApprovedAlwaysAddToPreBoot = 3  //!< aproved, added to ACL and Prebool ACL
        }

        /// <summary>
        /// Passes 3 as version and sets the tag, so this request is written with tag 0.
        /// </summary>
        public ApprovePciDeviceConnectionData() : base(3)
        {
            m_type = Type.PciDeviceConnectionConfig;
        }

        /// <summary>
        /// Byte order: tag 0 and route string from the base, then unique ID, connection ID,
        /// approval type as uint, four reserved uints and two reserved strings.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            bool success  = base._Serialize(outputStream);
            success      &= outputStream.WriteField(m_uniqueID);
            success      &= outputStream.Write(m_ConnectionID);
            success      &= outputStream.Write((uint)m_approvalType);
            success      &= outputStream.Write(m_reserved1);
            success      &= outputStream.Write(m_reserved2);
            success      &= outputStream.Write(m_reserved3);
            success      &= outputStream.Write(m_reserved4);
            success      &= outputStream.Write(m_reservedStr1);
            success      &= outputStream.Write(m_reservedStr2);

            return success;
        }

        public byte[]             m_uniqueID;
        public byte               m_ConnectionID;
        public ApprovalTypes      m_approvalType;
        /// <summary>
        /// Reserved uints default to 0 and strings to "Reserved", so callers only need to fill in
        /// the route, unique ID, connection ID and approval type.
        /// </summary>
        public uint               m_reserved1 = 0;
        public uint               m_reserved2 = 0;
        public uint               m_reserved3 = 0;
        public uint               m_reserved4 = 0;
        public string             m_reservedStr1 = "Reserved";
        public string             m_reservedStr2 = "Reserved";
    };

    // Remove connection from ACL
    public class RemoveApprovedConnectionFromAcl : IDriverApiData
    {
        /// <summary>
        /// Derives from IDriverApiData directly rather than DeviceApiData, so it writes no type tag
        /// or route string.
        /// </summary>
        public RemoveApprovedConnectionFromAcl() : base(1)
        {
        }

        /// <summary>
        /// Starts with whatever the base _Serialize writes, then the unique ID of the entry to
        /// remove and the reserved block. Reading is not supported.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            bool success  = base._Serialize(outputStream);
            success      &= outputStream.WriteField(m_uniqueID);
            success      &= outputStream.Write(m_reserved1);
            success      &= outputStream.Write(m_reserved2);
            success      &= outputStream.Write(m_reserved3);
            success      &= outputStream.Write(m_reserved4);
            success      &= outputStream.Write(m_reservedStr1);
            success      &= outputStream.Write(m_reservedStr2);

            return success;
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }

        public byte[]             m_uniqueID;
        public uint               m_reserved1    = 0;
        public uint               m_reserved2    = 0;
        public uint               m_reserved3    = 0;
        public uint               m_reserved4    = 0;
        public string             m_reservedStr1 = "Reserved";
        public string             m_reservedStr2 = "Reserved";
    };

    /// <summary>
    /// One ACL entry as read from the driver; ApprovedConnectionsList reads these as its list
    /// elements.
    /// </summary>
    public class ApprovedConnectionInfo : IDriverApiData
    {
        public ApprovedConnectionInfo() : base(2)
        {
        }

        /// <summary>
        /// Reads the unique ID as a byte vector, the model and vendor names, the pre-boot flag,
        /// then the reserved block. The reserved fields must be consumed so the next entry in the
        /// list starts correctly.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            bool success  = inputStream.ReadByteVector(ref m_uniqueID);
            success      &= inputStream.Read(ref m_modelName);
            success      &= inputStream.Read(ref m_vendorName);
            success      &= inputStream.Read(ref m_inPreBoot);
            success      &= inputStream.Read(ref m_reserved1);
            success      &= inputStream.Read(ref m_reserved2);
            success      &= inputStream.Read(ref m_reserved3);
            success      &= inputStream.Read(ref m_reserved4);
            success      &= inputStream.Read(ref m_reservedStr1);
            success      &= inputStream.Read(ref m_reservedStr2);

            return success;
        }

        public byte[]             m_uniqueID;
        public string             m_modelName;
        public string             m_vendorName;
        public bool               m_inPreBoot;
        public uint               m_reserved1;
        public uint               m_reserved2;
        public uint               m_reserved3;
        public uint               m_reserved4;
        public string             m_reservedStr1;
        public string             m_reservedStr2;
    };

    // Get Approved connections list
    public class ApprovedConnectionsList : IDriverApiData
    {
        public ApprovedConnectionsList() : base(1)
        {
        }

        /// <summary>
        /// Unlike TopologyInfo, the counted list comes first and the reserved block follows it, so
        /// all entries must be consumed before the reserved values. Clearing first keeps repeated
        /// calls from appending.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            // Starts as true so that the count read and every later step can only lower it through
            // &=.
            bool success = true;

            m_approvedConnections.Clear();

            ulong vectorSize = 0;
            success  &= inputStream.Read(ref vectorSize);
            for(ulong i = 0; i < vectorSize; ++i)
            {
                ApprovedConnectionInfo info = new ApprovedConnectionInfo();
                // A failed entry is still added and the loop keeps going, so the list length
                // always equals the count read, while the return value reports whether any entry
                // failed.
                success                     &= info.Deserialize(inputStream);
                m_approvedConnections.Add(info);
            }

            success      &= inputStream.Read(ref m_reserved1);
            success      &= inputStream.Read(ref m_reserved2);
            success      &= inputStream.Read(ref m_reserved3);
            success      &= inputStream.Read(ref m_reserved4);
            success      &= inputStream.Read(ref m_reservedStr1);
            success      &= inputStream.Read(ref m_reservedStr2);

            return success;
        }

        public List<ApprovedConnectionInfo>       m_approvedConnections    = new List<ApprovedConnectionInfo>();
        public uint                               m_reserved1              = 0;
        public uint                               m_reserved2              = 0;
        public uint                               m_reserved3              = 0;
        public uint                               m_reserved4              = 0;
        public string                             m_reservedStr1;
        public string                             m_reservedStr2;
    }

    // **********************************************************************************************************************
    //                              Firmware Update Related
    // **********************************************************************************************************************

    public class FirmwareUpdateInfo : IDriverApiData
    {
        /// <summary>
        /// Request carrying a firmware image for the node at m_routeString. It is write-only, and
        /// reading returns false.
        /// </summary>
        public FirmwareUpdateInfo() : base(2)
        {
        }

        /// <summary>
        /// Writes route, skip flag, reserved uints and strings, and the image last. The image comes
        /// after the reserved strings, so the receiver must take the reserved block before the
        /// image bytes.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            bool success =  outputStream.WriteField(m_routeString);
            success     &=  outputStream.Write(m_skipPreChecks);
            success     &=  outputStream.Write(m_reserved1);
            success     &=  outputStream.Write(m_reserved2);
            success     &=  outputStream.Write(m_reserved3);
            success     &=  outputStream.Write(m_reserved4);
            success     &=  outputStream.Write(m_reservedStr1);
            success     &=  outputStream.Write(m_reservedStr2);
            // The image goes through WriteField like the route string, not through Write.
            success     &=  outputStream.WriteField(m_image);

            return success;
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }

        public byte[]             m_routeString;
        public bool               m_skipPreChecks;
        public uint               m_reserved1    = 0;
        public uint               m_reserved2    = 0;
        public uint               m_reserved3    = 0;
        public uint               m_reserved4    = 0;
        public byte[]             m_image;
        public string             m_reservedStr1 = "Reserved";
        public string             m_reservedStr2 = "Reserved";
    };

    public class FirmwareUpdateStatusInput : IDriverApiData
    {
        /// <summary>
        /// Update progress query: only the route string is written, without the reserved block the
        /// other requests carry.
        /// </summary>
        public FirmwareUpdateStatusInput() : base(1)
        {
        }

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return outputStream.WriteField(m_routeString);
        }
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            return false;
        }

        public byte[]                       m_routeString;
    };

    public class FirmwareUpdateStatusOutput : IDriverApiData
    {
        /// <summary>
        /// Idle is 0, counting up to AuthenticationError at 5; m_state holds the raw number.
        /// </summary>
        public enum State
        {
            Idle,
            WritingToNvm,
            Authenticating,
            PowerCycling,
            Error,
            AuthenticationError
        };

        public FirmwareUpdateStatusOutput() : base(2)
        {
        }

        /// <summary>
        /// Reads route, state, bytes written and image length, with no reserved block.
        /// FirmwareUpdateCompleteInfo reads similar fields but follows them with reserved values.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            bool success =  inputStream.ReadByteVector(ref m_routeString);
            success     &=  inputStream.Read(ref m_state);
            success     &=  inputStream.Read(ref m_bytesWritten);
            success     &=  inputStream.Read(ref m_imageLength);

            return  success;
        }

        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            return false;
        }

        public byte[]             m_routeString;
        public uint               m_state;
        public uint               m_bytesWritten;
        public uint               m_imageLength;
    }

    public class I2cAccessIoctlReadInputData : IDriverApiData
    {
        public I2cAccessIoctlReadInputData() : base(1)
        {
        }

        /// <summary>
        /// Writes route, port, offset and length, then the reserved block. _Deserialize reads the
        /// same fields in the same order, so one object's output can be read back by another.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            bool success  = outputStream.WriteField(m_routeString);
            success      &= outputStream.Write(m_port);
            success      &= outputStream.Write(m_offset);
            success      &= outputStream.Write(m_length);
            success      &= outputStream.Write(m_reserved1);
            success      &= outputStream.Write(m_reserved2);
            success      &= outputStream.Write(m_reserved3);
            success      &= outputStream.Write(m_reserved4);
            success      &= outputStream.Write(m_reservedStr1);
            success      &= outputStream.Write(m_reservedStr2);

            return success;
        }

        /// <summary>
        /// Mirrors _Serialize field for field; changing one without the other breaks that round
        /// trip.
        /// </summary>
        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            bool success  = inputStream.ReadByteVector(ref m_routeString);
            success      &= inputStream.Read(ref m_port);
            success      &= inputStream.Read(ref m_offset);
            success      &= inputStream.Read(ref m_length);
            success      &= inputStream.Read(ref m_reserved1);
            success      &= inputStream.Read(ref m_reserved2);
            success      &= inputStream.Read(ref m_reserved3);
            success      &= inputStream.Read(ref m_reserved4);
            success      &= inputStream.Read(ref m_reservedStr1);
            success      &= inputStream.Read(ref m_reservedStr2);

            return success;
        }

        public byte[]                            m_routeString;
        public uint                              m_port;
        public uint                              m_offset;
        public uint                              m_length;
        public uint                              m_reserved1  = 0;
        public uint                              m_reserved2  = 0;
        public uint                              m_reserved3  = 0;
        public uint                              m_reserved4  = 0;
        public string                            m_reservedStr1 = "Reserved";
        public string                            m_reservedStr2 = "Reserved";
    };

    public class I2cAccessIoctlReadOutputData : IDriverApiData
    {
        public I2cAccessIoctlReadOutputData() : base(1)
        {
        }

        /// <summary>
        /// Writes the data bytes, then the reserved block; _Deserialize below reads them in the
        /// same order.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            bool success  = outputStream.WriteField(m_data);
            success      &= outputStream.Write(m_reserved1);
            success      &= outputStream.Write(m_reserved2);
            success      &= outputStream.Write(m_reserved3);
            success      &= outputStream.Write(m_reserved4);
            success      &= outputStream.Write(m_reservedStr1);
            success      &= outputStream.Write(m_reservedStr2);

            return success;
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            bool success  = inputStream.ReadByteVector(ref m_data);
            success      &= inputStream.Read(ref m_reserved1);
            success      &= inputStream.Read(ref m_reserved2);
            success      &= inputStream.Read(ref m_reserved3);
            success      &= inputStream.Read(ref m_reserved4);
            success      &= inputStream.Read(ref m_reservedStr1);
            success      &= inputStream.Read(ref m_reservedStr2);

            return success;
        }

        public byte[]                            m_data;
        public uint                              m_reserved1  = 0;
        public uint                              m_reserved2  = 0;
        public uint                              m_reserved3  = 0;
        public uint                              m_reserved4  = 0;
        public string                            m_reservedStr1 = "Reserved";
        public string                            m_reservedStr2 = "Reserved";
    };

    public class I2cAccessIoctlWriteInputData : IDriverApiData
    {
        public I2cAccessIoctlWriteInputData() : base(1)
        {
        }

        /// <summary>
        /// Same order as the read request, except that m_data, written as a byte field, takes the
        /// place of m_length after the offset. No separate length value is written here.
        /// </summary>
        public override bool _Serialize(DriverApiOutputStream outputStream)
        {
            bool success  = outputStream.WriteField(m_routeString);
            success      &= outputStream.Write(m_port);
            success      &= outputStream.Write(m_offset);
            success      &= outputStream.WriteField(m_data);
            success      &= outputStream.Write(m_reserved1);
            success      &= outputStream.Write(m_reserved2);
            success      &= outputStream.Write(m_reserved3);
            success      &= outputStream.Write(m_reserved4);
            success      &= outputStream.Write(m_reservedStr1);
            success      &= outputStream.Write(m_reservedStr2);

            return success;
        }

        public override bool _Deserialize(DriverApiInputStream inputStream)
        {
            bool success  = inputStream.ReadByteVector(ref m_routeString);
            success      &= inputStream.Read(ref m_port);
            success      &= inputStream.Read(ref m_offset);
            // The data is read as a byte vector at the same position where _Serialize writes it.
            success      &= inputStream.ReadByteVector(ref m_data);
            success      &= inputStream.Read(ref m_reserved1);
            success      &= inputStream.Read(ref m_reserved2);
            success      &= inputStream.Read(ref m_reserved3);
            success      &= inputStream.Read(ref m_reserved4);
            success      &= inputStream.Read(ref m_reservedStr1);
            success      &= inputStream.Read(ref m_reservedStr2);

            return success;
        }

        public byte[]                            m_routeString;
        public uint                              m_port;
        public uint                              m_offset;
        public byte[]                            m_data;
        public uint                              m_reserved1  = 0;
        public uint                              m_reserved2  = 0;
        public uint                              m_reserved3  = 0;
        public uint                              m_reserved4  = 0;
        public string                            m_reservedStr1 = "Reserved";
        public string                            m_reservedStr2 = "Reserved";
    };
}
