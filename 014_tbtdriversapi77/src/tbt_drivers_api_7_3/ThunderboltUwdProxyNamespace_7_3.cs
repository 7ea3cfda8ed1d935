/*
 * Defines the 7.3 data records exchanged with the Thunderbolt driver, and how each is written to
 * or read from a driver stream. Each record derives from tbt_drivers_api.IDriverApiData and passes
 * a data version number to its constructor. It overrides _Serialize for requests sent to the
 * driver and _Deserialize for replies and events read back; where a direction is not supported,
 * the override returns false. Every override visits its fields in one fixed order, combined with
 * non-short-circuiting &, so the stream position is consumed strictly in sequence, including by
 * composite records that read child records from the same stream. A version class checks for API
 * 7.3, and a Convert helper marshals structures to and from byte arrays through unmanaged memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace tbt_drivers_api_7_3
{
  #region DriverApiVersion_7_3

  /// <summary>Version 7.3</summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public class DriverApiVersion_7_3 : tbt_drivers_api.DriverApiVersion
  {
    /// <summary>
    /// Public static and writable rather than const, so IsCompatible compares against whatever
    /// these hold at the time of the call; assigning them elsewhere changes what counts as
    /// compatible.
    /// </summary>
    public static UInt32 MAJOR_API_VERSION = 7;
    public static UInt32 MINOR_API_VERSION = 3;

    /// <summary>
    /// Requires an exact match of both numbers: the major and minor inherited from DriverApiVersion
    /// must equal 7 and 3, so a driver reporting 7.2 or 7.4 gets false even though the major
    /// matches.
    /// </summary>
    public bool IsCompatible()
    {
      if (major == MAJOR_API_VERSION && minor == MINOR_API_VERSION)
        return true;

      return false;
    }
  }

  #endregion  // DriverApiVersion_7_3


  #region Convert

  /// <summary>Conversions between byte arrays and structures</summary>
  public static class Convert
  {
    /// <summary>Byte array to a structure</summary>
    public static T ByteArrayToStructure<T>(byte[] arr)
    {
      // The size comes from the marshaled layout of T, not from arr.Length. Only the first
      // structSize bytes of arr are used, and Marshal.Copy throws if arr holds fewer bytes than
      // that.
      int structSize = Marshal.SizeOf<T>();

      // Allocate memory for the unmanaged array
      IntPtr ptr = Marshal.AllocHGlobal(structSize);

      // The try/finally frees the unmanaged buffer even when the copy or PtrToStructure throws.
      // PtrToStructure builds a separate managed value, so freeing the buffer afterwards does not
      // affect what is returned.
      try
      {
        // Copy the byte array to the unmanaged memory
        Marshal.Copy(arr, 0, ptr, structSize);

        // Convert the unmanaged memory to a structure
        return Marshal.PtrToStructure<T>(ptr);
      }
      finally
      {
        // Free the unmanaged memory
        Marshal.FreeHGlobal(ptr);
      }
    }

    /// <summary>Structure to a byte array, the allocated byte array is structure size</summary>
    public static byte[] StructureToByteArray<T>(T obj)
    {
      // The returned array is always exactly the marshaled size of T; for example, a sequential
      // structure of two UInt32 fields with no padding yields 8 bytes.
      int structSize = Marshal.SizeOf<T>();

      byte[] dataBytes = new byte[structSize];

      IntPtr structPtr = Marshal.AllocHGlobal(structSize);
      // Passes false for fDeleteOld because the block was just allocated and holds no earlier
      // structure whose fields would need releasing.
      Marshal.StructureToPtr(obj, structPtr, false);
      Marshal.Copy(structPtr, dataBytes, 0, structSize);
      Marshal.FreeHGlobal(structPtr);

      return dataBytes;
    }
  }

  #endregion  // Convert

  #region DeviceInfo

  /// <summary>Version 3</summary>
  public class DeviceInfo : tbt_drivers_api.IDriverApiData
  {
    /// <summary>
    /// These fields are filled only by _Deserialize, in declaration order. Strings, UInt32 values
    /// and bools each use the Read overload picked by the field's declared type, so changing a
    /// field's type changes what is consumed from the stream and shifts every later field.
    /// </summary>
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
    /// <summary>
    /// This is a bit set described by DeviceInfoFlags. For example, a value of 3 means both
    /// AutoConnectEnabled (bit 0) and kernelDmaProtectionEnabled (bit 1) are set; test a bit with
    /// (m_flags &amp; (UInt32)DeviceInfoFlags.AutoConnectEnabled) != 0.
    /// </summary>
    public UInt32 m_flags;

    // reserved space
    public UInt32 m_reserved4;
    public string m_reservedStr1;
    public string m_reservedStr2;

    /// <summary>
    /// Passes 3 to the base constructor as this record's data version.
    /// </summary>
    public DeviceInfo() : base(3)
    {

    }
    /// <summary>
    /// DeviceInfo is only read back from the driver, so writing it is refused with false.
    /// </summary>
    public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
    {
      return false;
    }

    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      // The single & (not &&) evaluates every Read even after one fails, so the stream advances
      // through all fields and the result is true only if every read succeeded. This order has to
      // match the incoming layout; inserting or moving a line misreads every field after it.
      return
        inputStream.Read(ref m_driverVersion) &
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

        // reserved space
        inputStream.Read(ref m_reserved4) &
        inputStream.Read(ref m_reservedStr1) &
        inputStream.Read(ref m_reservedStr2);
    }

    /// <summary>
    /// [Flags] lets the two bits be combined with | and shown as a combined name.
    /// </summary>
    [Flags]
    public enum DeviceInfoFlags
    {
      AutoConnectEnabled = 1 << 0,
      kernelDmaProtectionEnabled = 1 << 1
    }
  }

  #endregion // DeviceInfo


  #region TopologyNodeInfo

  /// <summary>Topology node base data</summary>
  public class TopologyNodeInfo : tbt_drivers_api.IDriverApiData
  {
    /// <summary>
    /// Although declared before m_routeString, the node type is read after the route string.
    /// </summary>
    public UInt32 m_nodeType;
    public byte[] m_routeString;

    /// <summary>
    /// The data version comes from the subclass, because host routers, end points and inter-domain
    /// connections each carry their own version.
    /// </summary>
    public TopologyNodeInfo(UInt32 dataVersion) : base(dataVersion)
    {
    }
    /// <summary>
    /// Reads the part shared by all topology nodes. Every subclass calls this first, so the route
    /// string and node type always come before the subclass's own fields.
    /// </summary>
    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      return
        inputStream.ReadByteVector(ref m_routeString) &
        inputStream.Read(ref m_nodeType);
    }
  }

  /// <summary>Version 5</summary>
  public class HostRouterInfo : TopologyNodeInfo
  {
    public string m_deviceId;
    public bool m_hostSupportsExternalGPU;
    public bool m_RTD3Capable;
    public bool m_nativeEnabled;
    /// <summary>
    /// m_preBootSupported, m_ProtocolVersion and m_NumBootAcl are bytes here, while DeviceInfo
    /// holds the same names as bool or UInt32. Each record must keep its own field types, because
    /// the type decides which Read overload runs.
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


    public HostRouterInfo() : base(5/*dataVersion*/)
    {

    }
    /// <summary>
    /// Reads the base node fields, then the host-router fields, then four UInt32 and two string
    /// reserved slots. All of these must be consumed so that a following record in a TopologyInfo
    /// list starts at the right position.
    /// </summary>
    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      return
        base._Deserialize(inputStream) &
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

  /// <summary>Version 5</summary>
  public class EndPointInfo : TopologyNodeInfo
  {
    /// <summary>
    /// Values run from 0 to 7 in declaration order. m_state holds the raw UInt32, so compare with a
    /// cast, for example (EndPointInfo.State)m_state == State.Tunneled, which is 4.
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
      Error,
    }

    public string m_modelName;
    public string m_vendorName;
    public bool m_DeviceCertifiedForWindows;
    public bool m_LinkAggregated;
    public bool m_FirstDepthDevice;
    public bool m_LaneSpeed20G;
    /// <summary>
    /// Read with ReadByteVector, so its length is set by the incoming data rather than by a fixed
    /// size in this class.
    /// </summary>
    public byte[] m_uniqueID;
    public byte m_ConnectionID;
    public bool m_Approved;
    public bool m_Rejected;
    public bool m_Boot;
    public byte m_DeviceRejectionReason;
    /// <summary>
    /// Vendor and model ids are UInt16, so Read uses the 16-bit overload, narrower than the UInt32
    /// used for the device id in DeviceInfo.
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


    public EndPointInfo() : base(5/*dataVersion*/)
    {

    }
    /// <summary>
    /// Base node fields first, then the end-point fields in declaration order and the reserved
    /// block last; m_uniqueID sits between two bool reads and one byte read.
    /// </summary>
    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      return
        base._Deserialize(inputStream) &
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

  /// <summary>Version 4</summary>
  public class InterDomainConnectionInfo : TopologyNodeInfo
  {
    /// <summary>
    /// Values run from 0 to 5, and m_state stores the raw UInt32, so Connected arrives as 4 and
    /// Error as 5.
    /// </summary>
    public enum State
    {
      Idle = 0,
      InHandshake,
      LoggedOut,
      Authenticating,
      Connected,
      Error,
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


    public InterDomainConnectionInfo() : base(4/*dataVersion*/)
    {
    }
    /// <summary>
    /// The base fields come first, so the node's own route string is read before the local and
    /// remote route strings that follow later.
    /// </summary>
    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      return
        base._Deserialize(inputStream) &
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

  /// <summary>Toplogy structure returned by the driver</summary>
  public class TopologyInfo : tbt_drivers_api.IDriverApiData
  {
    /// <summary>
    /// The three lists are created once in the constructor and cleared at the start of each
    /// _Deserialize, so they are never null and re-reading an instance replaces their contents
    /// instead of appending.
    /// </summary>
    public List<HostRouterInfo> m_hostRouters;
    public List<EndPointInfo> m_endPoints;
    public List<InterDomainConnectionInfo> m_interDomainConnections;

    public UInt32 m_reserved1;
    public UInt32 m_reserved2;
    public UInt32 m_reserved3;
    public UInt32 m_reserved4;
    public string m_reservedStr1;
    public string m_reservedStr2;

    public TopologyInfo() : base(3/*dataVersion*/)
    {
      m_hostRouters = new List<HostRouterInfo>();
      m_endPoints = new List<EndPointInfo>();
      m_interDomainConnections = new List<InterDomainConnectionInfo>();
    }
    /// <summary>
    /// Unlike most records here, the reserved block comes first. It is followed by three sections,
    /// each a UInt64 count and then that many child records. For counts 1, 2 and 0, the stream
    /// carries one host router, two end points and no inter-domain connections.
    /// </summary>
    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      m_hostRouters.Clear();
      m_endPoints.Clear();
      m_interDomainConnections.Clear();

      // Ok starts from the first read and is narrowed with &=, so later reads still run after a
      // failure.
      bool Ok = inputStream.Read(ref m_reserved1);
      Ok &= inputStream.Read(ref m_reserved2);
      Ok &= inputStream.Read(ref m_reserved3);
      Ok &= inputStream.Read(ref m_reserved4);
      Ok &= inputStream.Read(ref m_reservedStr1);
      Ok &= inputStream.Read(ref m_reservedStr2);

      UInt64 hostRouterCount = 0;
      // The count is read as a UInt64, the same type as the loop variable, so the comparison needs
      // no conversion.
      Ok &= inputStream.Read(ref hostRouterCount);

      for (UInt64 i = 0; i < hostRouterCount; ++i)
      {
        HostRouterInfo hostRouter = new HostRouterInfo();
        // Children are read through Deserialize on the same stream, not through _Deserialize. Each
        // child is added even when its read failed, so after a false result the lists may hold
        // partly filled entries.
        Ok &= hostRouter.Deserialize(inputStream);
        m_hostRouters.Add(hostRouter);
      }

      UInt64 endPointCount = 0;
      Ok &= inputStream.Read(ref endPointCount);

      for (UInt64 i = 0; i < endPointCount; ++i)
      {
        EndPointInfo endPoint = new EndPointInfo();
        Ok &= endPoint.Deserialize(inputStream);
        m_endPoints.Add(endPoint);
      }

      UInt64 interDomainConnCount = 0;
      Ok &= inputStream.Read(ref interDomainConnCount);

      for (UInt64 i = 0; i < interDomainConnCount; ++i)
      {
        InterDomainConnectionInfo interDomainConn = new InterDomainConnectionInfo();
        Ok &= interDomainConn.Deserialize(inputStream);
        m_interDomainConnections.Add(interDomainConn);
      }

      // True only if the reserved block, all three counts and every child record read
      // successfully.
      return Ok;
    }
  }

  #endregion // TopologyInfo

  #region FirmwareUpdateCompleteInfo

  /// <summary>Version 1. Firmware upadte complete</summary>
  public class FirmwareUpdateCompleteInfo : tbt_drivers_api.IDriverApiData
  {
    /// <summary>
    /// Values run from 0 to 4, and m_status stores the raw UInt32, so WriteToNvmFailed arrives as
    /// 2.
    /// </summary>
    public enum Status
    {
      Successful = 0,
      ImagePrecheckFailed,
      WriteToNvmFailed,
      AuthenticationFailed,
      PowerCycleFailed,
    }

    public byte[] m_routeString;
    /// <summary>Firmware update write operation status: Success/Errors</summary>
    public UInt32 m_status;
    /// <summary>Actual number of bytes written to NVM</summary>
    public UInt32 m_bytesWritten;
    /// <summary>Firmware image length</summary>
    public UInt32 m_imageLength;

    public UInt32 m_reserved1;
    public UInt32 m_reserved2;
    public UInt32 m_reserved3;
    public UInt32 m_reserved4;
    public string m_reservedStr1;
    public string m_reservedStr2;

    public FirmwareUpdateCompleteInfo() : base(1)
    {
    }
    /// <summary>
    /// This record only arrives from the driver, for example as a DriverEvent payload, so writing
    /// it is refused with false.
    /// </summary>
    public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
    {
      return false;
    }

    /// <summary>
    /// Route string first, then status and the two byte counts, then the reserved block. No
    /// node-type field is read, because this class derives directly from IDriverApiData and not
    /// from TopologyNodeInfo.
    /// </summary>
    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      return
        inputStream.ReadByteVector(ref m_routeString) &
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
  #endregion // FirmwareUpdateCompleteInfo

  #region DriverEvent

  /// <summary>Version 4. Driver event DriverEvent</summary>
  public class DriverEvent : tbt_drivers_api.IDriverApiData
  {

    /// <summary>
    /// Numeric values follow declaration order from 0 to 10. The driver's UInt32 is cast straight
    /// to this enum, so a code such as 11 becomes an undeclared Event value and falls to the
    /// default branch.
    /// </summary>
    public enum Event
    {
      Unknown = 0,
      TopologyChanged,
      DeviceConnected,
      ApproveDeviceRequired,
      DeviceDisconncted,
      DeviceTunneled,
      InterDomainConnected,
      InterDomainDisconnected,
      FirmwareUpdateComplete,
      DeviceSecurityLevelMismatch,
      DeviceSL2ChallengeFailed,
    }
    /// <summary>
    /// Decides which one of the four payload fields below is set after _Deserialize; the other
    /// three stay null.
    /// </summary>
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

    public DriverEvent() : base(4)
    {
    }

    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      // Clears payloads from any earlier read, so a reused instance never shows a stale payload
      // next to the new event.
      m_topologyInfo = null;
      m_endPointInfo = null;
      m_interDomainConnectionInfo = null;
      m_firmwareUpdateCompleteInfo = null;

      UInt32 eventValue = 0;

      // The header is a UInt32 event code followed by the reserved block, and the payload comes
      // only after all of it.
      bool Ok = inputStream.Read(ref eventValue);
      m_event = (Event)eventValue;

      Ok &= inputStream.Read(ref m_reserved1) &
        inputStream.Read(ref m_reserved2) &
        inputStream.Read(ref m_reserved3) &
        inputStream.Read(ref m_reserved4) &
        inputStream.Read(ref m_reservedStr1) &
        inputStream.Read(ref m_reservedStr2);

      // Returns early so that no payload is built after a header that did not read fully.
      if (!Ok)
        return false;

      // Each case creates the payload for its event and returns that payload's Deserialize result.
      // For example, code 2 (DeviceConnected) and code 9 (DeviceSecurityLevelMismatch) both read
      // an EndPointInfo, while code 8 reads a FirmwareUpdateCompleteInfo.
      switch (m_event)
      {
        // Unknown (0) and any undeclared code leave every payload null and end in the false return
        // below, even though the header read succeeded.
        default:
        case Event.Unknown:
          break;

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
      }

      return false;
    }
  }

  #endregion // DriverEvent

  #region DeviceApiData

  /// <summary>Device API data</summary>
  public class DeviceApiData : tbt_drivers_api.IDriverApiData
  {
    /// <summary>
    /// Only one kind exists here; its value 0 is written as a UInt32 at the start of every
    /// serialized request of this family.
    /// </summary>
    public enum Type
    {
      PciDeviceConnectionConfig = 0
    }

    public byte[] m_routeString;
    /// <summary>
    /// Protected so that subclasses set it in their constructor, as ApprovePciDeviceConnectionData
    /// does.
    /// </summary>
    protected Type m_type;
    public DeviceApiData(UInt32 version) : base(version)
    {
    }

    /// <summary>
    /// This is a request-only record, so reading it is refused with false.
    /// </summary>
    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      return false;
    }

    /// <summary>
    /// Writes the type code, then the route string. Subclasses call this first, so these two fields
    /// always lead their own fields.
    /// </summary>
    public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
    {
      return
        outputStream.Write((UInt32)m_type) &
        outputStream.WriteField(m_routeString);
    }
  }

  #endregion // DeviceApiData


  #region ApprovePciDeviceConnectionData

  /// <summary>Device API data. Version 3</summary>
  public class ApprovePciDeviceConnectionData : DeviceApiData
  {
    /// <summary>
    /// Written as a UInt32, from 0 (Rejected) to 3 (ApprovedAlwaysAddToPreBoot).
    /// </summary>
    public enum ApprovalTypes
    {
      Rejected = 0,
      ApprovedOnce,
      ApprovedAlways,
      ApprovedAlwaysAddToPreBoot
    }

    public byte[] m_uniqueID;
    public byte m_ConnectionID;
    public ApprovalTypes m_approvalType;

    public UInt32 m_reserved1;
    public UInt32 m_reserved2;
    public UInt32 m_reserved3;
    public UInt32 m_reserved4;
    /// <summary>
    /// Outgoing reserved strings start as "Reserved" rather than null, so a caller that never
    /// touches them still sends a set value.
    /// </summary>
    public string m_reservedStr1 = "Reserved";
    public string m_reservedStr2 = "Reserved";

    /// <summary>
    /// Sets m_type so that base._Serialize writes type code 0 ahead of this record's fields.
    /// </summary>
    public ApprovePciDeviceConnectionData() : base(3)
    {
      m_type = DeviceApiData.Type.PciDeviceConnectionConfig;
    }
    /// <summary>
    /// The order on the wire is type code, route string, unique ID, the connection ID as a single
    /// byte, the approval type as a UInt32, then the reserved block.
    /// </summary>
    public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
    {
      return
        base._Serialize(outputStream) &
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

  #endregion // ApprovePciDeviceConnectionData

  #region RemoveApprovedConnectionFromAcl

  /// <summary>Remove approved connection from ACL, version 1 </summary>
  public class RemoveApprovedConnectionFromAcl : tbt_drivers_api.IDriverApiData
  {
    public byte[] m_uniqueID;
    public UInt32 m_reserved1;
    public UInt32 m_reserved2;
    public UInt32 m_reserved3;
    public UInt32 m_reserved4;
    public string m_reservedStr1 = "Reserved";
    public string m_reservedStr2 = "Reserved";

    public RemoveApprovedConnectionFromAcl() : base(1)
    {
    }
    /// <summary>
    /// The base class's _Serialize result is combined with &amp; ahead of the unique ID and
    /// reserved block. No type code or route string is written, because this class derives directly
    /// from IDriverApiData and not from DeviceApiData.
    /// </summary>
    public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
    {
      return
        base._Serialize(outputStream) &
        outputStream.WriteField(m_uniqueID) &
        outputStream.Write(m_reserved1) &
        outputStream.Write(m_reserved2) &
        outputStream.Write(m_reserved3) &
        outputStream.Write(m_reserved4) &
        outputStream.Write(m_reservedStr1) &
        outputStream.Write(m_reservedStr2);
    }

    /// <summary>
    /// Request-only, so reading returns false.
    /// </summary>
    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      return false;
    }
  }

  #endregion // RemoveApprovedConnectionFromAcl

  #region ApprovedConnectionInfo

  /// <summary>Approved connection info </summary>
  public class ApprovedConnectionInfo : tbt_drivers_api.IDriverApiData
  {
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

    public ApprovedConnectionInfo() : base(2)
    {

    }
    /// <summary>
    /// Reads the unique ID as a byte vector, then the names and pre-boot flag, then the reserved
    /// block. ApprovedConnectionsList calls this once per entry and relies on it consuming exactly
    /// one entry.
    /// </summary>
    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      return
        inputStream.ReadByteVector(ref m_uniqueID) &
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

  #endregion // ApprovedConnectionInfo

  #region ApprovedConnectionsList

  /// <summary>Approved connection list</summary>
  public class ApprovedConnectionsList : tbt_drivers_api.IDriverApiData
  {
    /// <summary>
    /// Created in the constructor and cleared on every read, so it is never null.
    /// </summary>
    public List<ApprovedConnectionInfo> m_approvedConnections;
    public UInt32 m_reserved1;
    public UInt32 m_reserved2;
    public UInt32 m_reserved3;
    public UInt32 m_reserved4;
    public string m_reservedStr1;
    public string m_reservedStr2;

    public ApprovedConnectionsList() : base(1)
    {
      m_approvedConnections = new List<ApprovedConnectionInfo>();
    }
    /// <summary>
    /// The order is the reverse of TopologyInfo: a UInt64 count and that many entries come first,
    /// and the reserved block comes last. A count of 0 reads no entries and goes straight to the
    /// reserved fields.
    /// </summary>
    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      bool Ok = true;
      m_approvedConnections.Clear();

      UInt64 approvedDeviceCount = 0;
      Ok &= inputStream.Read(ref approvedDeviceCount);

      for (UInt64 i = 0; i < approvedDeviceCount; ++i)
      {
        ApprovedConnectionInfo approvedConnInfo = new ApprovedConnectionInfo();
        // An entry is added even when its read failed; Ok records the failure, but the loop still
        // moves on to the next entry.
        Ok &= approvedConnInfo.Deserialize(inputStream);
        m_approvedConnections.Add(approvedConnInfo);
      }

      Ok &= inputStream.Read(ref m_reserved1);
      Ok &= inputStream.Read(ref m_reserved2);
      Ok &= inputStream.Read(ref m_reserved3);
      Ok &= inputStream.Read(ref m_reserved4);
      Ok &= inputStream.Read(ref m_reservedStr1);
      Ok &= inputStream.Read(ref m_reservedStr2);

      return Ok;
    }
  }
  #endregion // ApprovedConnectionsList

  #region FirmwareUpdateInfo

  /// <summary> Firmware update Info. Version 2 </summary>
  public class FirmwareUpdateInfo : tbt_drivers_api.IDriverApiData
  {
    public byte[] m_routeString;
    /// <summary> If == true, the driver DOESN'T perform image prechecks before updating the firmware</summary>
    public bool m_skipPreChecks;
    public UInt32 m_reserved1;
    public UInt32 m_reserved2;
    public UInt32 m_reserved3;
    public UInt32 m_reserved4;
    public byte[] m_image;

    public string m_reservedStr1 = "Reserved";
    public string m_reservedStr2 = "Reserved";

    public FirmwareUpdateInfo() : base(2)
    {
    }

    /// <summary>
    /// The image is written last, after the reserved strings rather than next to the route string.
    /// The full order is route string, skip flag, four UInt32 reserved values, two reserved
    /// strings, then the image.
    /// </summary>
    public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
    {
      return
        outputStream.WriteField(m_routeString) &
        outputStream.Write(m_skipPreChecks) &
        outputStream.Write(m_reserved1) &
        outputStream.Write(m_reserved2) &
        outputStream.Write(m_reserved3) &
        outputStream.Write(m_reserved4) &
        outputStream.Write(m_reservedStr1) &
        outputStream.Write(m_reservedStr2) &
        outputStream.WriteField(m_image);
    }

    /// <summary>
    /// Request-only, so reading returns false.
    /// </summary>
    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      return false;
    }
  }
  #endregion // FirmwareUpdateInfo

  #region FirmwareUpdateStatusInput

  /// <summary> Returns Firmware update status</summary>
  public class FirmwareUpdateStatusInput : tbt_drivers_api.IDriverApiData
  {
    public byte[] m_routeString;
    public FirmwareUpdateStatusInput() : base(1)
    {
    }

    /// <summary>
    /// Sends only the route string, with no reserved block.
    /// </summary>
    public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
    {
      return outputStream.WriteField(m_routeString);
    }

    /// <summary>
    /// Request-only, so reading returns false.
    /// </summary>
    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      return false;
    }
  }
  #endregion // FirmwareUpdateStatusInput

  #region FirmwareUpdateStatusOutput

  public class FirmwareUpdateStatusOutput : tbt_drivers_api.IDriverApiData
  {
    /// <summary>
    /// Values run from 0 to 5, so AuthenticationError arrives in m_state as 5.
    /// </summary>
    public enum State
    {
      Idle = 0,
      WritingToNvm,
      Authenticating,
      PowerCycling,
      Error,
      AuthenticationError,
    }

    public byte[] m_routeString;

    /// <summary> Firmware Update Status: Idle, WritingToNvm, Authenticating, PowerCycling, Error, AuthenticationErro</summary>
    public UInt32 m_state;
    public UInt32 m_bytesWritten;
    public UInt32 m_imageLength;

    public FirmwareUpdateStatusOutput() : base(2)
    {
    }

    /// <summary>
    /// Reads the route string, the raw state and the two byte counts, with no reserved block after
    /// them, unlike most replies here.
    /// </summary>
    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      return
        inputStream.ReadByteVector(ref m_routeString) &
        inputStream.Read(ref m_state) &
        inputStream.Read(ref m_bytesWritten) &
        inputStream.Read(ref m_imageLength);
    }

    /// <summary>
    /// Reply-only, so writing returns false.
    /// </summary>
    public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
    {
      return false;
    }
  }
  #endregion // FirmwareUpdateStatusOutput

  #region I2cAccessIoctlReadInputData

  /// <summary>
  /// I2C transactions legal channel range is 'power-of-two' and it's further reduced by the FW
  /// (as opposed to SMBus32, within which DP channels considered as real channels and for SMBus32 channels 0..6 are passed to the FW, while for I2C any channel except 1 and 2 is set to 1)
  /// Offset - I2C device register target address
  /// Max buffer is 128 bytes (short transaction), inp buffer size is 'power-of-2' (4..64). the driver is responsible for bit (4byte) alignment)
  /// No report to the user (UVS) if NAK'ed
  /// </summary>
  public class I2cAccessIoctlReadInputData : tbt_drivers_api.IDriverApiData
  {
    /// <summary> The driver can detect invalid channel number In case it's #1 or #2 and return ERROR</summary>
    public byte[] m_routeString;
    /// <summary>
    /// Port number for adapter or device operation. The driver verifies the range
    /// For device, the nvm channel number is set to 1.
    /// <para>Adapter: 1-6</para>
    /// <para>Device:  0</para>
    /// </summary>
    public UInt32 m_port;
    /// <summary>Endpoint (END) + Router (ROT) Device refister offset</summary>
    public UInt32 m_offset;

    /// <summary>Byte length to read</summary>
    public UInt32 m_length;

    /// <summary>Reserved fields not used by the driver</summary>
    public UInt32 m_reserved1;
    /// <summary>Reserved fields not used by the driver</summary>
    public UInt32 m_reserved2;
    /// <summary>Reserved fields not used by the driver</summary>
    public UInt32 m_reserved3;
    /// <summary>Reserved fields not used by the driver</summary>
    public UInt32 m_reserved4;

    /// <summary>Reserved fields not used by the driver</summary>
    public string m_reservedStr1 = "Reserved";
    /// <summary>Reserved fields not used by the driver</summary>
    public string m_reservedStr2 = "Reserved";

    public I2cAccessIoctlReadInputData() : base(1)
    {

    }

    /// <summary>
    /// _Serialize and _Deserialize walk the same ten fields in the same order, so an instance
    /// written out and read back keeps its values.
    /// </summary>
    public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
    {
      return
        outputStream.WriteField(m_routeString) &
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
    /// Mirrors _Serialize field for field; changing one without the other breaks that round trip.
    /// </summary>
    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      return
        inputStream.ReadByteVector(ref m_routeString) &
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

  #endregion  // I2cAccessIoctlReadInputData

}
