namespace TbtDeviceAdapter
{
    /// <summary>How the I/O manager passes the buffers of a control code.</summary>
    public enum IoctlMethod : uint
    {
        METHOD_BUFFERED = 0,
        METHOD_IN_DIRECT = 1,
        METHOD_OUT_DIRECT = 2,
        METHOD_NEITHER = 3,
    }

    /// <summary>
    /// A device I/O control code in the Windows layout (CTL_CODE):
    /// bits 31-16 device type, bits 15-14 required access, bits 13-2 function, bits 1-0 transfer method.
    /// </summary>
    public class IoctlCode
    {
        public IoctlCode(ushort deviceType, ushort function, IoctlMethod method, ushort access)
        {
            Value = ((uint)deviceType << 16) | ((uint)(access & 0x3) << 14) | ((uint)(function & 0xFFF) << 2) | ((uint)method & 0x3);
        }

        public uint Value { get; }
    }
}
