/*
 * Holds the data objects passed through the driver proxy interface, where nearly every field is
 * wrapped so callers can tell a value that was set from one left at its default. TbtApiField,
 * RouteString and UniqueId each become Valid only when their Value setter runs. Until then,
 * ToString prints "Invalid". The composite classes create a fresh, invalid wrapper for each field
 * at construction, so a consumer tests Valid per field instead of testing for null. ApiVersion,
 * SupportedApiVersions and DriverMultiApplicationEventData are the exceptions: their fields are
 * plain and start at zero or null.
 */
using System;
using System.Collections.Generic;

namespace ThunderboltUwdProxy
{
    /// <summary>
    /// Pairs a value with a flag telling whether it was ever assigned through Value.
    /// </summary>
    public class TbtApiField<T>
    {
        /// <summary>
        /// This field is public, and writing m_Value directly stores the value but leaves Valid
        /// unchanged.
        /// </summary>
        public T m_Value;
        /// <summary>
        /// Starts false; only the Value setter sets it, and nothing in this class clears it again.
        /// </summary>
        public bool Valid;

        public T Value
        {
            get
            {
                return this.m_Value;
            }

            set
            {
                this.m_Value = value;
                this.Valid = true;
            }
        }

        /// <summary>
        /// Provides information on the status and integrity of value's property.
        /// </summary>
        /// <returns>Valid / Invalid.</returns>
        public override string ToString()
        {
            // When valid, the text comes from the stored value's own ToString, e.g. a uint 3
            // prints "3".
            if (this.Valid) return this.m_Value.ToString();
            else return "Invalid";
        }
    }

    /// <summary>
    /// Route bytes with the same set-marks-valid rule as TbtApiField, plus dotted formatting and
    /// element-wise equality.
    /// </summary>
    public class RouteString
    {
        byte[] m_route;
        public bool Valid;

        public byte[] Value
        {
            get
            {
                return this.m_route;
            }

            set
            {
                this.m_route = value;
                this.Valid = true;
            }
        }

        /// <summary>
        /// Provides information on the status and integrity of value property.
        /// </summary>
        /// <returns>Valid / Invalid.</returns>
        public override string ToString()
        {
            if (this.Valid)
            {
                string routeString = "";
                // Every byte but the last is followed by a dot and the last is appended bare, so
                // {0, 1, 3} gives "0.1.3", and a single byte {5} skips the loop and gives "5".
                int lastIndex = this.m_route.Length - 1; 

                for (int i = 0; i < lastIndex; ++i)
                {
                    routeString += this.m_route[i].ToString();
                    routeString += ".";
                }

                routeString += this.m_route[lastIndex].ToString();

                return routeString;
            }
            else return "Invalid";
        }

        /// <summary>
        /// Equality
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(RouteString other)
        {
            // An invalid route string equals nothing.
            if (!Valid || !other.Valid) return false;

            // This overloads rather than overrides object.Equals, so ==, Dictionary and
            // List.Contains still compare references; only a direct call compares the lengths and
            // then each byte in order.
            if (this.m_route.Length != other.m_route.Length) return false;

            for (int i = 0; i < this.m_route.Length; ++i) if (this.m_route[i] != other.m_route[i]) return false;

            return true;
        }
    }

    /// <summary>
    /// Wraps an identifier byte array with the set-marks-valid rule; ToString renders it as
    /// uppercase hex grouped by colons.
    /// </summary>
    public class UniqueId
    {
        byte[] m_uniqueId;
        public bool Valid;

        public byte[] Value
        {
            get
            {
                return this.m_uniqueId;
            }

            set
            {
                this.m_uniqueId = value;
                this.Valid = true;
            }
        }

        /// <summary>
        /// Provides information on the status and integrity of value property.
        /// </summary>
        /// <returns>Valid / Invalid.</returns>
        public override string ToString()
        {
            if (this.Valid)
            {
                string uuid = "";
                // count tracks how many bytes have been written, so a colon follows every fourth
                // one; the last byte is added after the loop and never gets a trailing colon.
                int count = 0;
                int lastIndex = this.m_uniqueId.Length - 1;
                for (int i = 0; i < lastIndex; ++i)
                {
                    String delimiter = this.m_uniqueId[i].ToString("X");
                    // Pads single-digit hex to two characters, so 0x0A becomes "0A", matching the
                    // X2 format used for the last byte.
                    if (delimiter.Length == 1) delimiter = delimiter.Insert(0, "0");
                    uuid += delimiter;
                    count++;
                    // For example, 8 bytes 01..08 give "01020304:05060708", 16 bytes give four
                    // 8-digit groups joined by three colons, and 5 bytes give "01020304:05".
                    if (count % 4 == 0) uuid += ":";
                }
                uuid += this.m_uniqueId[lastIndex].ToString("X2");
                return uuid;
            }
            else return "Invalid";
        }
    }

    /// <summary>
    /// Plain numbers with no validity flag; both fields read 0 until set.
    /// </summary>
    public class ApiVersion
    {
        public uint major;
        public uint minor;
    }

    public class SupportedApiVersions
    {
        /// <summary>
        /// Both ends are null until assigned. GetSupportedApiVersions fills them with major 7, a
        /// low minor of 0 and a high minor of LastMinorApiVersion.
        /// </summary>
        public ApiVersion low;
        public ApiVersion high;
    }

    /// <summary>
    /// Every field starts as an invalid wrapper, so a partly filled object shows which values were
    /// actually supplied.
    /// </summary>
    public class HostControllerInfo
    {
        public TbtApiField<string> driverVersion = new TbtApiField<string>();
        public TbtApiField<string> driverBuildTime = new TbtApiField<string>();
        public TbtApiField<string> driverBuildDate = new TbtApiField<string>();
        public TbtApiField<string> driverBuildGitHash = new TbtApiField<string>();
        public TbtApiField<string> driverBuildConfiguration = new TbtApiField<string>();
        public TbtApiField<string> driverBuildPlatform = new TbtApiField<string>();
        public TbtApiField<string> hostControllerName = new TbtApiField<string>();
        public TbtApiField<uint> hostControllerDeviceId = new TbtApiField<uint>();
        public TbtApiField<string> busDeviceFunction = new TbtApiField<string>();
        public TbtApiField<uint> numberOfPorts = new TbtApiField<uint>();
        public TbtApiField<uint> thunderboltGeneration = new TbtApiField<uint>();
        public TbtApiField<bool> inSafeMode = new TbtApiField<bool>();

        public TbtApiField<bool> hostRouterInfoValid = new TbtApiField<bool>();
        public TbtApiField<string> firmwareVersion = new TbtApiField<string>();
        public TbtApiField<uint> ProtocolVersion = new TbtApiField<uint>();
        public TbtApiField<bool> hostSupportsExternalGPU = new TbtApiField<bool>();
        public TbtApiField<Rtd3State> RTD3State = new TbtApiField<Rtd3State>();
        public TbtApiField<bool> nativeEnabled = new TbtApiField<bool>();
        public TbtApiField<bool> preBootSupported = new TbtApiField<bool>();
        public TbtApiField<uint> NumBootAcl = new TbtApiField<uint>();
        public TbtApiField<SecurityLevel> securityLevel = new TbtApiField<SecurityLevel>();

        public TbtApiField<uint> initializing = new TbtApiField<uint>();
        public TbtApiField<uint> numOpenedDriverHandles = new TbtApiField<uint>();

        public TbtApiField<bool> autoConnectEnabled = new TbtApiField<bool>();
        public TbtApiField<bool> kernelDmaProtectionEnabled = new TbtApiField<bool>();
        /// <summary>
        /// The initializer goes through the Value setter, so in this class only this field starts
        /// Valid and true.
        /// </summary>
        public TbtApiField<bool> kernelDmaProtectionInfoValid = new TbtApiField<bool>() { Value = true };
        public TbtApiField<uint> enabledPorts = new TbtApiField<uint>();
    }

    /// <summary>
    /// Base for the three node kinds; nodeType and routeString are separate wrappers, and each
    /// starts invalid.
    /// </summary>
    public class TopologyNode
    {
        public TbtApiField<TopologyNodeType> nodeType = new TbtApiField<TopologyNodeType>();
        public RouteString routeString = new RouteString();
    }

    /// <summary>
    /// Several fields share names with HostControllerInfo but differ in type. ProtocolVersion and
    /// NumBootAcl are byte here and uint there, and preBootSupported is byte here and bool there.
    /// </summary>
    public class HostRouterNode : TopologyNode
    {
        public TbtApiField<string> deviceId = new TbtApiField<string>();
        public TbtApiField<bool> hostSupportsExternalGPU = new TbtApiField<bool>();
        public TbtApiField<bool> RTD3Capable = new TbtApiField<bool>();
        public TbtApiField<bool> nativeEnabled = new TbtApiField<bool>();
        public TbtApiField<byte> preBootSupported = new TbtApiField<byte>();
        public TbtApiField<byte> ProtocolVersion = new TbtApiField<byte>();
        public TbtApiField<byte> NumBootAcl = new TbtApiField<byte>();
        public TbtApiField<SecurityLevel> securityLevel = new TbtApiField<SecurityLevel>();
        public TbtApiField<byte> NvmMajorVersion = new TbtApiField<byte>();
        public TbtApiField<byte> NvmMinorVersion = new TbtApiField<byte>();
        public TbtApiField<bool> AllowOnly1stDepthUsbDevice = new TbtApiField<bool>();
    }

    public class EndPointNode : TopologyNode
    {
        public TbtApiField<string> modelName = new TbtApiField<string>();
        public TbtApiField<string> vendorName = new TbtApiField<string>();
        public TbtApiField<bool> DeviceCertifiedForWindows = new TbtApiField<bool>();
        public TbtApiField<bool> LinkAggregated = new TbtApiField<bool>();
        public TbtApiField<bool> FirstDepthDevice = new TbtApiField<bool>();
        public TbtApiField<bool> LaneSpeed20G = new TbtApiField<bool>();
        /// <summary>
        /// Uses UniqueId rather than TbtApiField, so ToString gives the grouped hex form.
        /// </summary>
        public UniqueId uniqueID = new UniqueId();
        public TbtApiField<byte> ConnectionID = new TbtApiField<byte>();
        public TbtApiField<bool> Approved = new TbtApiField<bool>();
        public TbtApiField<bool> Rejected = new TbtApiField<bool>();
        public TbtApiField<bool> Boot = new TbtApiField<bool>();
        public TbtApiField<byte> DeviceRejectionReason = new TbtApiField<byte>();
        public TbtApiField<ushort> vendorId = new TbtApiField<ushort>();
        public TbtApiField<ushort> modelId = new TbtApiField<ushort>();
        public TbtApiField<byte> controllerNum = new TbtApiField<byte>();
        public TbtApiField<byte> numOfControllers = new TbtApiField<byte>();
        public TbtApiField<bool> RTD3Supported = new TbtApiField<bool>();
        public TbtApiField<bool> externalGpu = new TbtApiField<bool>();
        public TbtApiField<string> deviceId = new TbtApiField<string>();
        public TbtApiField<string> nvmVersion = new TbtApiField<string>();
        public TbtApiField<EndPointState> state = new TbtApiField<EndPointState>();
        public TbtApiField<uint> isInAcl = new TbtApiField<uint>();
        public TbtApiField<uint> devicePower = new TbtApiField<uint>();
        public TbtApiField<SecurityLevel> securityLevel = new TbtApiField<SecurityLevel>();
        public TbtApiField<bool> isUpdatable = new TbtApiField<bool>();
        public TbtApiField<bool> isUsb4Device = new TbtApiField<bool>();
    }

    public class ApprovedConnectionData
    {
        public UniqueId uniqueID = new UniqueId();
        public TbtApiField<string> modelName = new TbtApiField<string>();
        public TbtApiField<string> vendorName = new TbtApiField<string>();
        public TbtApiField<bool> inPreBoot = new TbtApiField<bool>();
    }

    /// <summary>
    /// Besides the inherited routeString, it carries separate local and remote route strings and
    /// host router IDs, each with its own Valid flag.
    /// </summary>
    public class InterDomainConnectionNode : TopologyNode
    {
        public TbtApiField<bool> approveRequired = new TbtApiField<bool>();
        public TbtApiField<bool> LinkAggregated = new TbtApiField<bool>();
        public TbtApiField<bool> LaneSpeed20G = new TbtApiField<bool>();
        public UniqueId RemoteHostRouterUniqueID = new UniqueId();
        public UniqueId LocalHostRouterUniqueID = new UniqueId();
        public RouteString LocalRouteString = new RouteString();
        public RouteString RemoteRouteString = new RouteString();
        public TbtApiField<InterDomainConnectionState> state = new TbtApiField<InterDomainConnectionState>();
        public TbtApiField<string> remoteHostName = new TbtApiField<string>();
    }

    /// <summary>
    /// The lists start empty rather than null, so an empty topology can be iterated without a
    /// check.
    /// </summary>
    public class Topology
    {
        public List<HostRouterNode> hostRouters = new List<HostRouterNode>();
        public List<EndPointNode> endPoints = new List<EndPointNode>();
        public List<InterDomainConnectionNode> interDomainConnections = new List<InterDomainConnectionNode>();
    }

    public class FirmwareUpdateStatus
    {
        public TbtApiField<FirmwareUpdateState> state = new TbtApiField<FirmwareUpdateState>();
        public TbtApiField<uint> bytesWritten = new TbtApiField<uint>();
        public TbtApiField<uint> imageLength = new TbtApiField<uint>();
    }

    /// <summary>
    /// WaitAndRetrieveDriverEvent reads eventLength from the wait result and passes it as the
    /// length to RetrieveDriverEvent.
    /// </summary>
    public class DriverEventInfo
    {
        public TbtApiField<UInt64> eventLength = new TbtApiField<UInt64>();
        public TbtApiField<UInt64> sequenceNumber = new TbtApiField<UInt64>();
    }

    public class FirmwareUpdateCompleteEventInfo
    {
        public RouteString routeString = new RouteString();
        public TbtApiField<FirmwareUpdateCompleteStatus> status = new TbtApiField<FirmwareUpdateCompleteStatus>();
        public TbtApiField<uint> bytesWritten = new TbtApiField<uint>();
        public TbtApiField<uint> imageLength = new TbtApiField<uint>();
    }

    /// <summary>
    /// All payload wrappers start invalid; their Valid flags, together with type, show which
    /// payload was filled in.
    /// </summary>
    public class DriverEventData
    {
        public TbtApiField<DriverEventType> type = new TbtApiField<DriverEventType>();
        public TbtApiField<Topology> topologyInfo = new TbtApiField<Topology>();
        public TbtApiField<EndPointNode> endPointInfo = new TbtApiField<EndPointNode>();
        public TbtApiField<InterDomainConnectionNode> interDomainConnectionInfo = new TbtApiField<InterDomainConnectionNode>();
        public TbtApiField<FirmwareUpdateCompleteEventInfo> firmwareUpdateCompleteInfo = new TbtApiField<FirmwareUpdateCompleteEventInfo>();
    }

    public class DriverMultiApplicationEndPointEventData
    {
        public UniqueId uniqueId = new UniqueId();
    }

    public class DriverMultiApplicationInterDomainEventData
    {
        public UniqueId localUniqueId = new UniqueId();
    }

    /// <summary>
    /// Unlike the other classes, these fields have no initializer: eventId is 0 (InvalidEvent), and
    /// both info objects are null until assigned.
    /// </summary>
    public class DriverMultiApplicationEventData
    {
        public DriverMultiApplicationEventId eventId;
        public DriverMultiApplicationEndPointEventData endPointInfo;
        public DriverMultiApplicationInterDomainEventData interDomainInfo;
    }

    /// <summary>
    /// Major and minor are separate wrappers, so one can be valid while the other is not.
    /// </summary>
    public class NvmVersion
    {
        public TbtApiField<uint> major = new TbtApiField<uint>();
        public TbtApiField<uint> minor = new TbtApiField<uint>();
    }
}
