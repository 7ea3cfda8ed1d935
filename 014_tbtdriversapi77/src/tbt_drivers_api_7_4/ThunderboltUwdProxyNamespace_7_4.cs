using System;
using System.Linq;

namespace tbt_drivers_api_7_4
{
  #region I2cAccessIoctlReadOutputData

  /// <summary>Result of I2C read transaction Output data</summary>
  public class I2cAccessIoctlReadOutputData : tbt_drivers_api.IDriverApiData
  {
    /// <summary> The buffer contains read data, the driver allocates read buffer per actual data size </summary>
    public byte[] m_data;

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

    public I2cAccessIoctlReadOutputData() : base(1)
    {
    }

    public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
    {
      return
        outputStream.WriteField(m_data) &
        outputStream.Write(m_reserved1) &
        outputStream.Write(m_reserved2) &
        outputStream.Write(m_reserved3) &
        outputStream.Write(m_reserved4) &
        outputStream.Write(m_reservedStr1) &
        outputStream.Write(m_reservedStr2);
    }

    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      return
        inputStream.ReadByteVector(ref m_data) &
        inputStream.Read(ref m_reserved1) &
        inputStream.Read(ref m_reserved2) &
        inputStream.Read(ref m_reserved3) &
        inputStream.Read(ref m_reserved4) &
        inputStream.Read(ref m_reservedStr1) &
        inputStream.Read(ref m_reservedStr2);
    }
  }
  #endregion // I2cAccessIoctlReadOutputData

  #region I2cAccessIoctlWriteInputData

  /// <summary>
  /// I2C transactions legal channel range is 'power-of-two' and it's further reduced by the FW
  /// (as opposed to SMBus32, within which DP channels considered as real channels and for SMBus32 channels 0..6 are passed to the FW, while for I2C any channel except 1 and 2 is set to 1)
  /// Offset - I2C device register target address
  /// Inp buffer might be of any valid size (the driver is responsible for bit (4byte) alignment)
  /// No report to the user (UVS) if NAK'ed
  /// </summary>
  public class I2cAccessIoctlWriteInputData : tbt_drivers_api.IDriverApiData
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
    /// <summary> The buffer contains data to be writen to the device </summary>
    public byte[] m_data;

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

    public I2cAccessIoctlWriteInputData() : base(1)
    {

    }
    public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
    {
      return
        outputStream.WriteField(m_routeString) &
        outputStream.Write(m_port) &
        outputStream.Write(m_offset) &
        outputStream.WriteField(m_data) &
        outputStream.Write(m_reserved1) &
        outputStream.Write(m_reserved2) &
        outputStream.Write(m_reserved3) &
        outputStream.Write(m_reserved4) &
        outputStream.Write(m_reservedStr1) &
        outputStream.Write(m_reservedStr2);
    }

    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      return
        inputStream.ReadByteVector(ref m_routeString) &
        inputStream.Read(ref m_port) &
        inputStream.Read(ref m_offset) &
        inputStream.ReadByteVector(ref m_data) &
        inputStream.Read(ref m_reserved1) &
        inputStream.Read(ref m_reserved2) &
        inputStream.Read(ref m_reserved3) &
        inputStream.Read(ref m_reserved4) &
        inputStream.Read(ref m_reservedStr1) &
        inputStream.Read(ref m_reservedStr2);
    }
  }
  #endregion // I2cAccessIoctlWriteInputData 

  #region  ReadNvmIoctlInputData

  /// <summary>Read from NVM data structure</summary>
  public class ReadNvmIoctlInputData : tbt_drivers_api.IDriverApiData
  {
    /// <summary> Used to find router by RouteString, NULL for Host router default length </summary>
    public byte[] m_routeString;

    /// <summary> byte offset in target nvm </summary>
    public UInt32 m_offset;
    /// <summary>  byte length to read from nvm </summary>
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

    public ReadNvmIoctlInputData() : base(1)
    {

    }
    public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
    {
      return
        outputStream.WriteField(m_routeString) &
        outputStream.Write(m_offset) &
        outputStream.Write(m_length) &
        outputStream.Write(m_reserved1) &
        outputStream.Write(m_reserved2) &
        outputStream.Write(m_reserved3) &
        outputStream.Write(m_reserved4) &
        outputStream.Write(m_reservedStr1) &
        outputStream.Write(m_reservedStr2);
    }

    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      return
        inputStream.ReadByteVector(ref m_routeString) &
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
  #endregion // ReadNvmIoctlInputData

  #region ReadNvmIoctlOutputData

  /// <summary>Read from NVM Output data</summary>
  public class ReadNvmIoctlOutputData : tbt_drivers_api.IDriverApiData
  {
    /// <summary> The buffer contains read data, the driver allocates read buffer per actual data size </summary>
    public byte[] m_data;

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

    public ReadNvmIoctlOutputData() : base(1)
    {
    }

    public override bool _Serialize(tbt_drivers_api.DriverApiOutputStream outputStream)
    {
      return
        outputStream.WriteField(m_data) &
        outputStream.Write(m_reserved1) &
        outputStream.Write(m_reserved2) &
        outputStream.Write(m_reserved3) &
        outputStream.Write(m_reserved4) &
        outputStream.Write(m_reservedStr1) &
        outputStream.Write(m_reservedStr2);
    }

    public override bool _Deserialize(tbt_drivers_api.DriverApiInputStream inputStream)
    {
      return
        inputStream.ReadByteVector(ref m_data) &
        inputStream.Read(ref m_reserved1) &
        inputStream.Read(ref m_reserved2) &
        inputStream.Read(ref m_reserved3) &
        inputStream.Read(ref m_reserved4) &
        inputStream.Read(ref m_reservedStr1) &
        inputStream.Read(ref m_reservedStr2);
    }
  }
  #endregion // ReadNvmIoctlOutputData

}
