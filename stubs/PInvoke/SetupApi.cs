// Stand-in for the PInvoke.SetupApi package (not served here): only the members the code calls,
// declared over Windows' setupapi.dll as that package declares them. The structs are laid out as
// the native SP_*_W structs; their WCHAR arrays are fixed-size buffers whose first character is
// FixedElementField, the way the code reads them.
using System;
using System.Runtime.InteropServices;

namespace PInvoke
{
    /// <summary>The native FILETIME: two unsigned 32-bit halves of a count of 100-nanosecond intervals.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }

    public static partial class SetupApi
    {
        private const string SetupApiDll = "setupapi.dll";

        public const int LINE_LEN = 256;
        public const int MAX_PATH = 260;

        /// <summary>Which driver list a SetupDi driver call works on.</summary>
        public enum DriverType : uint
        {
            SPDIT_NODRIVER = 0,
            SPDIT_CLASSDRIVER = 1,
            SPDIT_COMPATDRIVER = 2,
        }

        /// <summary>Flags of SetupDiGetClassDevs.</summary>
        [Flags]
        public enum GetClassDevsFlags : uint
        {
            DIGCF_DEFAULT = 0x1,
            DIGCF_PRESENT = 0x2,
            DIGCF_ALLCLASSES = 0x4,
            DIGCF_PROFILE = 0x8,
            DIGCF_DEVICEINTERFACE = 0x10,
        }

        /// <summary>A device property key: a property category GUID and a property id.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DEVPROPKEY
        {
            public Guid fmtid;
            public uint pid;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVINFO_DATA
        {
            public int cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;

            public static SP_DEVINFO_DATA Create() => new SP_DEVINFO_DATA { cbSize = Marshal.SizeOf<SP_DEVINFO_DATA>() };
        }

        /// <summary>WCHAR[LINE_LEN].</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Size = LINE_LEN * sizeof(char))]
        public struct LineBuffer
        {
            public char FixedElementField;
        }

        /// <summary>WCHAR[MAX_PATH].</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Size = MAX_PATH * sizeof(char))]
        public struct PathBuffer
        {
            public char FixedElementField;
        }

        /// <summary>WCHAR[ANYSIZE_ARRAY]: the start of a multi-string that runs past the struct.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct AnySizeBuffer
        {
            public char FixedElementField;
        }

        /// <summary>SP_DRVINFO_DATA_V2_W.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SP_DRVINFO_DATA
        {
            public int cbSize;
            public DriverType DriverType;
            public UIntPtr Reserved;
            public LineBuffer Description;
            public LineBuffer MfgName;
            public LineBuffer ProviderName;
            public FILETIME DriverDate;
            public ulong DriverVersion;

            public static SP_DRVINFO_DATA Create() => new SP_DRVINFO_DATA { cbSize = Marshal.SizeOf<SP_DRVINFO_DATA>() };
        }

        /// <summary>SP_DRVINFO_DETAIL_DATA_W.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SP_DRVINFO_DETAIL_DATA
        {
            public int cbSize;
            public FILETIME InfDate;
            public int CompatIDsOffset;
            public int CompatIDsLength;
            public UIntPtr Reserved;
            public LineBuffer SectionName;
            public PathBuffer InfFileName;
            public LineBuffer DrvDescription;
            public AnySizeBuffer HardwareID;

            public static SP_DRVINFO_DETAIL_DATA Create() => new SP_DRVINFO_DETAIL_DATA { cbSize = Marshal.SizeOf<SP_DRVINFO_DETAIL_DATA>() };
        }

        /// <summary>A device information set (HDEVINFO), destroyed when released.</summary>
        public class SafeDeviceInfoSetHandle : SafeHandle
        {
            public SafeDeviceInfoSetHandle() : base(new IntPtr(-1), true)
            {
            }

            public SafeDeviceInfoSetHandle(IntPtr preexistingHandle, bool ownsHandle) : base(new IntPtr(-1), ownsHandle)
            {
                SetHandle(preexistingHandle);
            }

            public override bool IsInvalid => handle == IntPtr.Zero || handle == new IntPtr(-1);

            protected override bool ReleaseHandle() => SetupDiDestroyDeviceInfoList(handle);
        }

        [DllImport(SetupApiDll, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SetupDiGetClassDevsW")]
        public static extern SafeDeviceInfoSetHandle SetupDiGetClassDevs(IntPtr classGuid, string enumerator, IntPtr hwndParent, GetClassDevsFlags flags);

        [DllImport(SetupApiDll, SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInfo(SafeDeviceInfoSetHandle deviceInfoSet, int memberIndex, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport(SetupApiDll, SetLastError = true)]
        public static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

        [DllImport(SetupApiDll, SetLastError = true, EntryPoint = "SetupDiGetDevicePropertyW")]
        public static extern unsafe bool SetupDiGetDeviceProperty(SafeDeviceInfoSetHandle deviceInfoSet, SP_DEVINFO_DATA* deviceInfoData, DEVPROPKEY* propertyKey,
            out uint propertyType, byte* propertyBuffer, int propertyBufferSize, out int requiredSize, uint flags);

        [DllImport(SetupApiDll, SetLastError = true, EntryPoint = "SetupDiBuildDriverInfoList")]
        private static extern unsafe bool SetupDiBuildDriverInfoList(SafeDeviceInfoSetHandle deviceInfoSet, SP_DEVINFO_DATA* deviceInfoData, DriverType driverType);

        public static unsafe bool SetupDiBuildDriverInfoList(SafeDeviceInfoSetHandle deviceInfoSet, SP_DEVINFO_DATA? deviceInfoData, DriverType driverType)
        {
            var data = deviceInfoData.GetValueOrDefault();
            return SetupDiBuildDriverInfoList(deviceInfoSet, deviceInfoData.HasValue ? &data : null, driverType);
        }

        [DllImport(SetupApiDll, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SetupDiEnumDriverInfoW")]
        private static extern unsafe bool SetupDiEnumDriverInfo(SafeDeviceInfoSetHandle deviceInfoSet, SP_DEVINFO_DATA* deviceInfoData, DriverType driverType, uint memberIndex, SP_DRVINFO_DATA* driverInfoData);

        public static unsafe bool SetupDiEnumDriverInfo(SafeDeviceInfoSetHandle deviceInfoSet, SP_DEVINFO_DATA? deviceInfoData, DriverType driverType, uint memberIndex, ref SP_DRVINFO_DATA driverInfoData)
        {
            var data = deviceInfoData.GetValueOrDefault();
            fixed (SP_DRVINFO_DATA* driverInfo = &driverInfoData)
            {
                return SetupDiEnumDriverInfo(deviceInfoSet, deviceInfoData.HasValue ? &data : null, driverType, memberIndex, driverInfo);
            }
        }

        [DllImport(SetupApiDll, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SetupDiGetDriverInfoDetailW")]
        public static extern unsafe bool SetupDiGetDriverInfoDetail(SafeDeviceInfoSetHandle deviceInfoSet, SP_DEVINFO_DATA* deviceInfoData, SP_DRVINFO_DATA* driverInfoData,
            byte* driverInfoDetailData, int driverInfoDetailDataSize, out int requiredSize);
    }
}
