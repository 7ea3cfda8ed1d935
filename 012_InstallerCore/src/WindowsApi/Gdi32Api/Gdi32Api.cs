/*
 * Finds display adapters through the D3DKMT functions exported by gdi32.dll, keeps those whose PCI
 * vendor ID equals PCI_DEV_VENDOR_INTEL, and sends driver-private escape packets to one chosen
 * adapter to read its GSC context count and per-context records. KmQueryDevices builds a ToolState
 * whose Devices list holds one PciDeviceData per kept adapter. The caller then picks
 * SelectedAdapter, and InitializeEscapeInterface opens that adapter and creates a device, writing
 * hAdapter and hDevice back into the list entry. GetNumberOfGscContexts and GetGscContextInfo read
 * that stored hAdapter, so they only work after this sequence. Every native exchange serialises a
 * structure into a byte array, copies it into an unmanaged HGlobal buffer, makes the call and then
 * reads the buffer back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Installer.Core.Utilities.Logging;
using PInvoke;

#nullable enable
namespace Installer.Core.WindowsApi.Gdi32Api
{
    public static class Gdi32Api
    {
        /// <summary>
        /// State that is passed between calls. Devices is filled by KmQueryDevices, and
        /// SelectedAdapter is an index into it. Because Devices is a List, entries that
        /// KmOpenAdapter and KmCreateDevice write back are seen by every copy of this struct that
        /// shares the list, even copies passed by value. A freshly built ToolState has
        /// SelectedAdapter 0, not WIN_PCI_ADAPTER_INVALID.
        /// </summary>
        public struct ToolState
        {
            public int SelectedAdapter;
            public List<PciDeviceData> Devices;
        }

        /// <summary>
        /// Sentinel value for SelectedAdapter. KmOpenAdapter and KmCreateDevice test for it before
        /// they index Devices, and they return -EINVAL (-22) when it is set.
        /// </summary>
        public const int WIN_PCI_ADAPTER_INVALID = -1;

        /// <summary>
        /// One adapter entry, built by QueryAdapterInfoFromLuid. It is a struct kept in a List, so
        /// the indexer returns a copy. Any change must be assigned back through
        /// pState.Devices[index] = ..., as KmOpenAdapter and KmCreateDevice do, or the change is
        /// lost.
        /// </summary>
        public struct PciDeviceData
        {
            /// <summary>
            /// The four string fields are copied from the fixed-length strings in
            /// D3DKMT_ADAPTERREGISTRYINFO.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string? adapter_name;

            [MarshalAs(UnmanagedType.LPStr)]
            public string? bios_name;

            [MarshalAs(UnmanagedType.LPStr)]
            public string? dac_type;

            [MarshalAs(UnmanagedType.LPStr)]
            public string? chip_type;
            
            [MarshalAs(UnmanagedType.U1)]
            public bool is_discrete;

            /// <summary>
            /// Narrowed from the uint VendorID in D3DKMT_DEVICE_IDS. By this point the value has
            /// already been compared with PCI_DEV_VENDOR_INTEL.
            /// </summary>
            public ushort vendor_id;

            public ushort dev_id;

            /// <summary>
            /// PCI bus, device and function numbers, copied from the KMTQAITYPE_ADAPTERADDRESS
            /// query.
            /// </summary>
            public AddressData address;

            public MemoryData memory;

            /// <summary>
            /// Each field holds the masked bit itself, not 0 or 1. For an adapter type value of
            /// 0x1003, RenderSupported is 0x1, DisplaySupported is 0x2, Prototype is 0x1000, and
            /// every other field is 0. Test a field with != 0, not == 1.
            /// </summary>
            public struct FeaturesStruct
            {
                public uint RenderSupported; public uint DisplaySupported; public uint SoftwareDevice; public uint PostDevice;
                public uint HybridDiscrete; public uint HybridIntegrated; public uint IndirectDisplayDevice; public uint Paravirtualized;
                public uint ACGSupported; public uint SupportSetTimingsFromVidPn; public uint Detachable; public uint ComputeOnly; public uint Prototype;
            }

            /// <summary>
            /// flags and features share offset 0, so flags reads the same four bytes as
            /// features.RenderSupported.
            /// </summary>
            [StructLayout(LayoutKind.Explicit)]
            public struct FeaturesUnion
            {
                [FieldOffset(0)] public uint flags;
                [FieldOffset(0)] public FeaturesStruct features;
            }
            /// <summary>
            /// Only features is filled in the shown code. flags is reachable only through the
            /// overlay.
            /// </summary>
            public FeaturesUnion features;

            /// <summary>
            /// Identifies the adapter across separate enumerations. KmOpenAdapter compares both
            /// LowPart and HighPart against a fresh D3DKMTEnumAdapters result to find the adapter
            /// again.
            /// </summary>
            public LUID luid;

            /*
            * Used to track instances of opened Adapter handles.
            */
            [MarshalAs(UnmanagedType.U1)]
            public bool is_open; public  uint hDevice; public uint hAdapter;
        }
        
        public struct AddressData { public uint bus; public uint device; public uint function; }

        /// <summary>
        /// Built with new UIntPtr(ulong). In a 32-bit process that constructor throws
        /// OverflowException for a value above 32 bits. The throw would escape
        /// QueryAdapterInfoFromLuid and be caught in KmQueryDevices, which then returns null.
        /// </summary>
        public struct MemoryData
        {
            public UIntPtr dedicated_video_memory_size;
            public UIntPtr dedicated_system_memory_size;
            public UIntPtr shared_system_memory_size;

        }

        /// <summary>
        /// QueryAdapterInfoFromLuid compares each adapter's VendorID with this value. Adapters that
        /// do not match are not added to Devices.
        /// </summary>
        public const ushort PCI_DEV_VENDOR_INTEL = 0x8086;

        /// <summary>
        /// Managed copy of one GFX_ESCAPE_FWU_ACTIVE_CTX_REC, as returned by GetGscContextInfo.
        /// </summary>
        public struct GscContextInfo
        {
            public uint ProcessId { get; set; }
            public string? ProcessName { get; set; }
        }

        /// <summary>
        /// Bit flags that are meant to be combined with |. Reserved2 covers the upper 24 bits.
        /// </summary>
        [Flags]
        public enum D3DDDI_ESCAPEFLAGS : uint
        {
            HardwareAccess = 0x1,
            DeviceStatusQuery = 0x2,
            ChangeFrameLatency = 0x4,
            NoAdapterSynchronization = 0x8,
            Reserved = 0x10,
            VirtualMachineData = 0x20,
            DriverKnownEscape = 0x40,
            DriverCommonEscape = 0x80,
            Reserved2 = 0xFFFFFF00
        }

        /// <summary>
        /// Flags and Value share offset 0, so the same four bytes can be read or written either as
        /// the enum or as a raw uint.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct D3DDDI_ESCAPEFLAGS_UNION
        {
            [FieldOffset(0)] public D3DDDI_ESCAPEFLAGS Flags;
            [FieldOffset(0)] public uint Value;
        }

        /// <summary>
        /// Packs two fields into one uint: SlotId is the low 24 bits and Reserved is the top 8.
        /// Each setter masks its input and keeps the other field. For _value 0xAB000010, SlotId
        /// reads 0x10 and Reserved reads 0xAB. Setting SlotId = 0x01234567 stores only 0x234567 and
        /// keeps 0xAB. Setting Reserved = 0x1FF stores 0xFF.
        /// </summary>
        public struct PatchLocationStruct
        {
            private uint _value;

            public uint SlotId
            {
                get => _value & 0x00FFFFFF;
                set => _value = (_value & 0xFF000000) | (value & 0x00FFFFFF);
            }

            public uint Reserved
            {
                get => (_value & 0xFF000000) >> 24;
                set => _value = (_value & 0x00FFFFFF) | ((value & 0xFF) << 24);
            }

            public uint Value
            {
                get => _value;
                set => _value = value;
            }
        }

        /// <summary>
        /// Explicit offsets lay out six consecutive uints, giving a 24-byte record. PatchLocation
        /// occupies the 4 bytes at offset 4 as one packed uint.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct D3DDDI_PATCHLOCATIONLIST
        {
            [FieldOffset(0)] public uint AllocationIndex;

            [FieldOffset(4)][MarshalAs(UnmanagedType.Struct)] public PatchLocationStruct PatchLocation;

            [FieldOffset(8)] public uint DriverId;

            [FieldOffset(12)] public uint AllocationOffset;

            [FieldOffset(16)] public uint PatchOffset;

            [FieldOffset(20)] public uint SplitOffset;
        }

        /// <summary>
        /// Output of the KMTQAITYPE_ADAPTERADDRESS query. It is copied field by field into
        /// AddressData.
        /// </summary>
        public struct D3DKMT_ADAPTERADDRESS
        {
            public uint BusNumber; public uint DeviceNumber; public uint FunctionNumber;
        }

        /// <summary>
        /// Four inline buffers of 260 UTF-16 characters each, so Marshal.SizeOf reports 4 × 260 × 2
        /// = 2080 bytes. QueryAdapterInfo&lt;T&gt; passes that size to the driver as
        /// PrivateDriverDataSize. On read-back, each string ends at its first null character.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct D3DKMT_ADAPTERREGISTRYINFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string? AdapterString;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string? BiosString;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string? DacType;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string? ChipType;
        }

        /// <summary>
        /// One element of the enumeration array. hAdapter is a handle opened by D3DKMTEnumAdapters,
        /// which is why KmQueryDevices and KmOpenAdapter close every element's handle after use.
        /// </summary>
        public struct D3DKMT_ADAPTERINFO
        {
            public uint hAdapter; public LUID AdapterLuid; public uint NumOfSources;
            [MarshalAs(UnmanagedType.Bool)] public bool bPrecisePresentRegionsPreferred;
        }

        /// <summary>
        /// Output of the KMTQAITYPE_ADAPTERTYPE query. QueryAdapterInfoFromLuid reads Flags.Value
        /// as raw bits and masks it against D3DKMT_ADAPTERTYPE_FLAGS.
        /// </summary>
        public struct D3DKMT_ADAPTERTYPE
        {
            [StructLayout(LayoutKind.Explicit)]
            public struct FlagsUnion
            {
                [FieldOffset(0)] public D3DKMT_ADAPTERTYPE_FLAGS Flags; [FieldOffset(0)] public uint Value;
            }
            
            public FlagsUnion Flags;
        }

        /// <summary>
        /// QueryAdapterInfoFromLuid masks with the thirteen single-bit members from RenderSupported
        /// to Prototype, one for each FeaturesStruct field.
        /// </summary>
        [Flags]
        public enum D3DKMT_ADAPTERTYPE_FLAGS : uint
        {
            RenderSupported = 0x1,
            DisplaySupported = 0x2,
            SoftwareDevice = 0x4,
            PostDevice = 0x8,
            HybridDiscrete = 0x10,
            HybridIntegrated = 0x20,
            IndirectDisplayDevice = 0x40,
            Paravirtualized = 0x80,
            ACGSupported = 0x100,
            SupportSetTimingsFromVidPn = 0x200,
            Detachable = 0x400,
            ComputeOnly = 0x800,
            Prototype = 0x1000,
            RuntimePowerManagement = 0x2000,
            Reserved_18Bits = 0xFFFFC000,
            Reserved_19Bits = 0xFFFFE000,
            Reserved_21Bits = 0xFFFFF000,
            Reserved_25Bits = 0xFFFFF800,
            Reserved_28Bits = 0xFFFFFFF0
        }
        
        /// <summary>
        /// Used to close a handle, whether it came from enumeration or from
        /// D3DKMTOpenAdapterFromLuid.
        /// </summary>
        public struct D3DKMT_CLOSEADAPTER
        {
            public uint hAdapter;
        }
        
        public struct D3DKMT_CREATEDEVICEFLAGS
        {
            public uint LegacyMode;
            public uint RequestVSync;
        }

        /// <summary>
        /// KmCreateDevice fills only hAdapter and Flags. The driver writes hDevice. The pointer and
        /// size fields stay zero.
        /// </summary>
        public struct D3DKMT_CREATEDEVICE
        {
            public uint hAdapter; public D3DKMT_CREATEDEVICEFLAGS Flags; public uint hDevice;
            public IntPtr pCommandBuffer; public uint CommandBufferSize;
            public IntPtr pAllocationList; public uint AllocationListSize;
            public IntPtr pPatchLocationList; public uint PatchLocationListSize;
        }

        /// <summary>
        /// Output of the physical-adapter device ID query. Only VendorID and DeviceID are carried
        /// into PciDeviceData.
        /// </summary>
        public struct D3DKMT_DEVICE_IDS
        {
            public uint VendorID; public uint DeviceID; public uint SubVendorID; public uint SubSystemID; public uint RevisionID; public uint BusType;
        }

        /// <summary>
        /// Adapters is an inline array of MAX_ENUM_ADAPTERS (16) entries. The call writes
        /// NumAdapters and the first NumAdapters entries, and the [In, Out] ref marshalling copies
        /// them back. Loops must stop at NumAdapters.
        /// </summary>
        public struct D3DKMT_ENUMADAPTERS
        {
            public const int MAX_ENUM_ADAPTERS = 16;
            [MarshalAs(UnmanagedType.U4)] public uint NumAdapters;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_ENUM_ADAPTERS)] public D3DKMT_ADAPTERINFO[] Adapters;
        }

        /// <summary>
        /// KmEscapeGeneric and GetGscContextInfo fill hAdapter, Type, pPrivateDriverData and
        /// PrivateDriverDataSize. hDevice and hContext are left at 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct D3DKMT_ESCAPE
        {
            public uint hAdapter; public uint hDevice;
            public D3DKMT_ESCAPETYPE Type;
            public D3DDDI_ESCAPEFLAGS Flags;
            public IntPtr pPrivateDriverData; public uint PrivateDriverDataSize;
            public uint hContext;
        }

        /// <summary>
        /// Every escape in this code uses D3DKMT_ESCAPE_DRIVERPRIVATE, which hands the private data
        /// buffer to the adapter's driver.
        /// </summary>
        [Flags]
        public enum D3DKMT_ESCAPETYPE : uint
        {
            D3DKMT_ESCAPE_DRIVERPRIVATE = 0,
            D3DKMT_ESCAPE_VIDMM = 1,
            D3DKMT_ESCAPE_TDRDBGCTRL = 2,
            D3DKMT_ESCAPE_VIDSCH = 3,
            D3DKMT_ESCAPE_DEVICE = 4,
            D3DKMT_ESCAPE_DMM = 5,
            D3DKMT_ESCAPE_DEBUG_SNAPSHOT = 6,
            D3DKMT_ESCAPE_DRT_TEST = 8,
            D3DKMT_ESCAPE_DIAGNOSTICS = 9,
            D3DKMT_ESCAPE_OUTPUTDUPL_SNAPSHOT = 10,
            D3DKMT_ESCAPE_OUTPUTDUPL_DIAGNOSTICS = 11,
            D3DKMT_ESCAPE_BDD_PNP = 12,
            D3DKMT_ESCAPE_BDD_FALLBACK = 13,
            D3DKMT_ESCAPE_ACTIVATE_SPECIFIC_DIAG = 14,
            D3DKMT_ESCAPE_MODES_PRUNED_OUT = 15,
            D3DKMT_ESCAPE_WHQL_INFO = 16,
            D3DKMT_ESCAPE_BRIGHTNESS = 17,
            D3DKMT_ESCAPE_EDID_CACHE = 18,
            D3DKMT_ESCAPE_MIRACAST_DISPLAY_REQUEST = 20,
            D3DKMT_ESCAPE_HISTORY_BUFFER_STATUS = 21,
            D3DKMT_ESCAPE_MIRACAST_ADAPTER_DIAG_INFO = 23,
            D3DKMT_ESCAPE_FORCE_BDDFALLBACK_HEADLESS = 24,
            D3DKMT_ESCAPE_REQUEST_MACHINE_CRASH = 25,
            D3DKMT_ESCAPE_SOFTGPU_ENABLE_DISABLE_HMD = 27,
            D3DKMT_ESCAPE_PROCESS_VERIFIER_OPTION = 28,
            D3DKMT_ESCAPE_ADAPTER_VERIFIER_OPTION = 29,
            D3DKMT_ESCAPE_IDD_REQUEST = 30,
            D3DKMT_ESCAPE_DOD_SET_DIRTYRECT_MODE = 31,
            D3DKMT_ESCAPE_LOG_CODEPOINT_PACKET = 32,
            D3DKMT_ESCAPE_LOG_USERMODE_DAIG_PACKET = 33,
            D3DKMT_ESCAPE_GET_EXTERNAL_DIAGNOSTICS = 34,
            D3DKMT_ESCAPE_GET_DISPLAY_CONFIGURATIONS = 36,
            D3DKMT_ESCAPE_QUERY_IOMMU_STATUS = 37,
            D3DKMT_ESCAPE_CCD_DATABASE = 38,
            D3DKMT_ESCAPE_QUERY_DMA_REMAPPING_STATUS = 39,
            D3DKMT_ESCAPE_WIN32K_START = 1024,
            D3DKMT_ESCAPE_WIN32K_HIP_DEVICE_INFO = 1024,
            D3DKMT_ESCAPE_WIN32K_QUERY_CD_ROTATION_BLOCK = 1025,
            D3DKMT_ESCAPE_WIN32K_DPI_INFO = 1026,
            D3DKMT_ESCAPE_WIN32K_PRESENTER_VIEW_INFO = 1027,
            D3DKMT_ESCAPE_WIN32K_SYSTEM_DPI = 1028,
            D3DKMT_ESCAPE_WIN32K_BDD_FALLBACK = 1029,
            D3DKMT_ESCAPE_WIN32K_DDA_TEST_CTL = 1030,
            D3DKMT_ESCAPE_WIN32K_USER_DETECTED_BLACK_SCREEN = 1031,
            D3DKMT_ESCAPE_WIN32K_DISPBROKER_TEST = 1035,
            D3DKMT_ESCAPE_WIN32K_COLOR_PROFILE_INFO = 1036,
            D3DKMT_ESCAPE_WIN32K_SET_DIMMED_STATE = 1037,
            D3DKMT_ESCAPE_WIN32K_SPECIALIZED_DISPLAY_TEST = 1038
        }

        /// <summary>
        /// Input is AdapterLuid and output is hAdapter. A handle from a successful call has to be
        /// released with D3DKMTCloseAdapter. KmQueryDevices does this right away, while
        /// KmOpenAdapter keeps the handle in the device entry.
        /// </summary>
        public struct D3DKMT_OPENADAPTERFROMLUID
        {
            public LUID AdapterLuid; public uint hAdapter;
        }

        /// <summary>
        /// Output of the KMTQAITYPE_PHYSICALADAPTERCOUNT query. A nonzero status aborts
        /// QueryAdapterInfoFromLuid before the device IDs are read.
        /// </summary>
        public struct D3DKMT_PHYSICAL_ADAPTER_COUNT
        {
            public uint Count;
        }

        /// <summary>
        /// Request block built by both QueryAdapterInfo overloads. pPrivateDriverData must point to
        /// at least PrivateDriverDataSize bytes that stay valid for the whole call.
        /// </summary>
        public struct D3DKMT_QUERYADAPTERINFO
        {
            public uint hAdapter; public KMTQUERYADAPTERINFOTYPE Type;
            public IntPtr pPrivateDriverData; public uint PrivateDriverDataSize;
        }

        /// <summary>
        /// PhysicalAdapterIndex is an input chosen by the caller. DeviceIds is written by the
        /// driver.
        /// </summary>
        public struct D3DKMT_QUERY_DEVICE_IDS
        {
            public uint PhysicalAdapterIndex; public D3DKMT_DEVICE_IDS DeviceIds;
        }

        /// <summary>
        /// Three 64-bit sizes that QueryAdapterInfoFromLuid copies into MemoryData.
        /// </summary>
        public struct D3DKMT_SEGMENTSIZEINFO
        {
            public ulong DedicatedVideoMemorySize; public ulong DedicatedSystemMemorySize; public ulong SharedSystemMemorySize;
        }
        
        /// <summary>
        /// The values are placed in the escape header's major code. This code only sends
        /// GFX_ESCAPE_FWU.
        /// </summary>
        public enum GFX_ESCAPE_CODE_T : long
        {
            GFX_ESCAPE_CODE_DEBUG_CONTROL = 0,
            GFX_ESCAPE_DISPLAY_CONTROL = 1,
            GFX_ESCAPE_CUICOM_CONTROL = 1,
            GFX_ESCAPE_GMM_CONTROL = 2,
            GFX_ESCAPE_CAMARILLO_CONTROL = 3,
            GFX_ESCAPE_ROTATION_CONTROL = 4,
            GFX_ESCAPE_PAVP_CONTROL = 5,
            GFX_ESCAPE_UMD_GENERAL_CONTROL = 6,
            GFX_ESCAPE_RESOURCE_CONTROL = 7,
            GFX_ESCAPE_SOFTBIOS_CONTROL = 8,
            GFX_ESCAPE_ACPI_CONTROL = 9,
            GFX_ESCAPE_CODE_KM_DAF = 10,
            GFX_ESCAPE_CODE_PERF_CONTROL = 11,
            GFX_ESCAPE_IGPA_INSTRUMENTATION_CONTROL = 12,
            GFX_ESCAPE_CODE_OCA_TEST_CONTROL = 13,
            GFX_ESCAPE_AUTHCHANNEL = 14,
            GFX_ESCAPE_SHARED_RESOURCE = 15,
            GFX_ESCAPE_PWRCONS_CONTROL = 16,
            GFX_ESCAPE_KMD = 17,
            GFX_ESCAPE_DDE = 18,
            GFX_ESCAPE_IFFS = 19,
            GFX_ESCAPE_TOOLS_CONTROL = 20,
            GFX_ESCAPE_ULT_FW = 21,
            GFX_ESCAPE_HDCP_SRVC = 22,
            GFX_ESCAPE_KM_GUC = 23,
            GFX_ESCAPE_EVENT_PROFILING = 24,
            GFX_ESCAPE_WAFTR = 25,
            GFX_ESCAPE_KM_GUC_INTERNAL = 26,
            GFX_ESCAPE_PSMI = 27,
            GFX_ESCAPE_GSC_DEBUG = 28,
            GFX_ESCAPE_FWU = 29,
            GFX_ESCAPE_PERF_STATS = 100,
            GFX_ESCAPE_SW_DECRYPTION = 101,
            GFX_ESCAPE_CHECK_PRESENT_DURATION_SUPPORT = 102,
            GFX_ESCAPE_GET_DISPLAYINFO_ESCAPE = 103,
            GFX_ESCAPE_VIRTUAL_DISPLAYS = 104,
            GFX_ESCAPE_SECURESPRITE_BANDWIDTH = 105,
            GFX_ESCAPE_MISC = 106,
            GFX_ESCAPE_VGPU = 107,
            GFX_ESCAPE_GET_MMIO_PTR = 108,
            GFX_MAX_ESCAPE_CODES = 109
        } 
        
        /// <summary>
        /// With Pack = 1 the record is a 4-byte ProcessId followed by 260 UTF-16 characters, so
        /// Marshal.SizeOf gives 4 + 520 = 524 bytes. GetGscContextInfo advances through the raw
        /// buffer by exactly this stride.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        public struct GFX_ESCAPE_FWU_ACTIVE_CTX_REC
        {
            public uint ProcessId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string? ProcessName;
        }
        
        /// <summary>
        /// Minor codes placed in GFX_ESCAPE_FWU_DATA_COMMON.EscapeCode. The shown code sends
        /// QUERY_ACTIVE_CTX_COUNT and QUERY_ACTIVE_CTX_INFO.
        /// </summary>
        public enum GFX_ESCAPE_FWU_CODE : uint
        {
            GFX_ESCAPE_CODE_FWU_SET_FWU_STATUS = 0,
            GFX_ESCAPE_CODE_FWU_QUERY_FWU_STATUS = 1,
            GFX_ESCAPE_CODE_FWU_QUERY_ACTIVE_CTX_COUNT = 2,
            GFX_ESCAPE_CODE_FWU_QUERY_ACTIVE_CTX_INFO = 3,
            GFX_ESCAPE_CODE_FWU_MAX = 4
        }
        
        /// <summary>
        /// With Pack = 1 this is the 16-byte header followed by a 4-byte code, 20 bytes in all. The
        /// FWU request structures begin with it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct GFX_ESCAPE_FWU_DATA_COMMON
        {
            public GFX_ESCAPE_HEADER Header;
            public GFX_ESCAPE_FWU_CODE EscapeCode;
        }

        /// <summary>
        /// Occupies 24 bytes: 20 bytes of common data plus the count that the driver writes.
        /// GetNumberOfGscContexts sends and reads back exactly this size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct GFX_ESCAPE_FWU_QUERY_ACTIVE_CTX_COUNT_DATA
        {
            public GFX_ESCAPE_FWU_DATA_COMMON Common;
            public uint ActiveContextCount;
        }
        
        /// <summary>
        /// Fixed part of the variable-length context query: 20 bytes of common data, RecordsFilled
        /// at offset 20, then ContextRecords at offset 24. ContextRecords is IntPtr.Size bytes,
        /// which makes the struct 32 bytes in a 64-bit process. GetGscContextInfo subtracts
        /// IntPtr.Size so that the records start directly at offset 24, in place of this field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct GFX_ESCAPE_FWU_QUERY_ACTIVE_CTX_INFO_DATA
        {
            public GFX_ESCAPE_FWU_DATA_COMMON Common;
            public uint RecordsFilled;
            public IntPtr ContextRecords;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct GFX_ESCAPE_FWU_QUERY_ACTIVE_CTX_INFO_DATA2
        {
            public GFX_ESCAPE_FWU_DATA_COMMON Common;
            public uint RecordsFilled;
            public GFX_ESCAPE_FWU_ACTIVE_CTX_REC[]? ContextRecords;
        }
        
        /// <summary>
        /// A 16-byte header with two overlapping views of the same bytes. Callers here use Size and
        /// EscapeCode. Size is set to the payload length, excluding these 16 bytes, and CheckSum is
        /// left 0.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size=16)]
        public struct GFX_ESCAPE_HEADER
        {
            [FieldOffset(0)]
            public uint Size;
            [FieldOffset(4)]
            public uint CheckSum;
            [FieldOffset(8)]
            public GFX_ESCAPE_CODE_T EscapeCode;
            [FieldOffset(0)]
            public uint ulReserved1;
            [FieldOffset(4)]
            public ushort usEscapeVersion;
            [FieldOffset(6)]
            public ushort usFileVersion;
            [FieldOffset(8)]
            public GFX_ESCAPE_CODE_T ulMajorEscapeCode;
            [FieldOffset(12)]
            public uint uiMinorEscapeCode;
        }

        /// <summary>
        /// Selectors for D3DKMTQueryAdapterInfo. QueryAdapterInfoFromLuid issues seven of them, and
        /// each expects the matching output structure and size.
        /// </summary>
        [Flags]
        public enum KMTQUERYADAPTERINFOTYPE : uint
        {
            KMTQAITYPE_UMDRIVERPRIVATE = 0,
            KMTQAITYPE_UMDRIVERNAME = 1,
            KMTQAITYPE_UMOPENGLINFO = 2,
            KMTQAITYPE_GETSEGMENTSIZE = 3,
            KMTQAITYPE_ADAPTERGUID = 4,
            KMTQAITYPE_FLIPQUEUEINFO = 5,
            KMTQAITYPE_ADAPTERADDRESS = 6,
            KMTQAITYPE_SETWORKINGSETINFO = 7,
            KMTQAITYPE_ADAPTERREGISTRYINFO = 8,
            KMTQAITYPE_CURRENTDISPLAYMODE = 9,
            KMTQAITYPE_MODELIST = 10,
            KMTQAITYPE_CHECKDRIVERUPDATESTATUS = 11,
            KMTQAITYPE_VIRTUALADDRESSINFO = 12,
            KMTQAITYPE_DRIVERVERSION = 13,
            KMTQAITYPE_ADAPTERTYPE = 15,
            KMTQAITYPE_OUTPUTDUPLCONTEXTSCOUNT = 16,
            KMTQAITYPE_WDDM_1_2_CAPS = 17,
            KMTQAITYPE_UMD_DRIVER_VERSION = 18,
            KMTQAITYPE_DIRECTFLIP_SUPPORT = 19,
            KMTQAITYPE_MULTIPLANEOVERLAY_SUPPORT = 20,
            KMTQAITYPE_DLIST_DRIVER_NAME = 21,
            KMTQAITYPE_WDDM_1_3_CAPS = 22,
            KMTQAITYPE_MULTIPLANEOVERLAY_HUD_SUPPORT = 23,
            KMTQAITYPE_WDDM_2_0_CAPS = 24,
            KMTQAITYPE_NODEMETADATA = 25,
            KMTQAITYPE_CPDRIVERNAME = 26,
            KMTQAITYPE_XBOX = 27,
            KMTQAITYPE_INDEPENDENTFLIP_SUPPORT = 28,
            KMTQAITYPE_MIRACASTCOMPANIONDRIVERNAME = 29,
            KMTQAITYPE_PHYSICALADAPTERCOUNT = 30,
            KMTQAITYPE_PHYSICALADAPTERDEVICEIDS = 31,
            KMTQAITYPE_DRIVERCAPS_EXT = 32,
            KMTQAITYPE_QUERY_MIRACAST_DRIVER_TYPE = 33,
            KMTQAITYPE_QUERY_GPUMMU_CAPS = 34,
            KMTQAITYPE_QUERY_MULTIPLANEOVERLAY_DECODE_SUPPORT = 35,
            KMTQAITYPE_QUERY_HW_PROTECTION_TEARDOWN_COUNT = 36,
            KMTQAITYPE_QUERY_ISBADDRIVERFORHWPROTECTIONDISABLED = 37,
            KMTQAITYPE_MULTIPLANEOVERLAY_SECONDARY_SUPPORT = 38,
            KMTQAITYPE_INDEPENDENTFLIP_SECONDARY_SUPPORT = 39,
            KMTQAITYPE_PANELFITTER_SUPPORT = 40,
            KMTQAITYPE_PHYSICALADAPTERPNPKEY = 41,
            KMTQAITYPE_GETSEGMENTGROUPSIZE = 42,
            KMTQAITYPE_MPO3DDI_SUPPORT = 43,
            KMTQAITYPE_HWDRM_SUPPORT = 44,
            KMTQAITYPE_MPOKERNELCAPS_SUPPORT = 45,
            KMTQAITYPE_MULTIPLANEOVERLAY_STRETCH_SUPPORT = 46,
            KMTQAITYPE_GET_DEVICE_VIDPN_OWNERSHIP_INFO = 47,
            KMTQAITYPE_QUERYREGISTRY = 48,
            KMTQAITYPE_KMD_DRIVER_VERSION = 49,
            KMTQAITYPE_BLOCKLIST_KERNEL = 50,
            KMTQAITYPE_BLOCKLIST_RUNTIME = 51,
            KMTQAITYPE_ADAPTERGUID_RENDER = 52,
            KMTQAITYPE_ADAPTERADDRESS_RENDER = 53,
            KMTQAITYPE_ADAPTERREGISTRYINFO_RENDER = 54,
            KMTQAITYPE_CHECKDRIVERUPDATESTATUS_RENDER = 55,
            KMTQAITYPE_DRIVERVERSION_RENDER = 56,
            KMTQAITYPE_ADAPTERTYPE_RENDER = 57,
            KMTQAITYPE_WDDM_1_2_CAPS_RENDER = 58,
            KMTQAITYPE_WDDM_1_3_CAPS_RENDER = 59,
            KMTQAITYPE_QUERY_ADAPTER_UNIQUE_GUID = 60,
            KMTQAITYPE_NODEPERFDATA = 61,
            KMTQAITYPE_ADAPTERPERFDATA = 62,
            KMTQAITYPE_ADAPTERPERFDATA_CAPS = 63,
            KMTQUITYPE_GPUVERSION = 64,
            KMTQAITYPE_DRIVER_DESCRIPTION = 65,
            KMTQAITYPE_DRIVER_DESCRIPTION_RENDER = 66,
            KMTQAITYPE_SCANOUT_CAPS = 67,
            KMTQAITYPE_DISPLAY_UMDRIVERNAME = 71,
            KMTQAITYPE_PARAVIRTUALIZATION_RENDER = 68,
            KMTQAITYPE_SERVICENAME = 69,
            KMTQAITYPE_WDDM_2_7_CAPS = 70,
            KMTQAITYPE_TRACKEDWORKLOAD_SUPPORT = 72,
            KMTQAITYPE_HYBRID_DLIST_DLL_SUPPORT = 73,
            KMTQAITYPE_DISPLAY_CAPS = 74,
            KMTQAITYPE_WDDM_2_9_CAPS = 75,
            KMTQAITYPE_CROSSADAPTERRESOURCE_SUPPORT = 76,
            KMTQAITYPE_WDDM_3_0_CAPS = 77,
            KMTQAITYPE_WSAUMDIMAGENAME = 78,
            KMTQAITYPE_VGPUINTERFACEID = 79,
            KMTQAITYPE_WDDM_3_1_CAPS = 80
        }

        /// <summary>
        /// A locally unique adapter ID. KmOpenAdapter matches both parts, and KmQueryDevices logs
        /// HighPart and then LowPart in hex.
        /// </summary>
        public struct LUID
        {
            public uint LowPart; public int HighPart;
        }

        private const string GDI32_DLL = "gdi32.dll";

        /// <summary>
        /// Each import returns an NTSTATUS, and callers decide success from that return value.
        /// </summary>
        [DllImport(GDI32_DLL, ExactSpelling = false, SetLastError = true)]
        private static extern NTSTATUS D3DKMTEnumAdapters([In, Out] ref D3DKMT_ENUMADAPTERS EnumAdapters);

        [DllImport(GDI32_DLL, ExactSpelling = false, SetLastError = true)]
        private static extern NTSTATUS D3DKMTOpenAdapterFromLuid([In, Out] ref D3DKMT_OPENADAPTERFROMLUID Luid);
        
        [DllImport(GDI32_DLL, ExactSpelling = false, SetLastError = true)]
        private static extern NTSTATUS D3DKMTQueryAdapterInfo([In, Out] ref D3DKMT_QUERYADAPTERINFO queryAdapterInfo);
        
        [DllImport(GDI32_DLL, ExactSpelling = false, SetLastError = true)]
        private static extern NTSTATUS D3DKMTCloseAdapter([In, Out] ref D3DKMT_CLOSEADAPTER closeAdapter);

        [DllImport(GDI32_DLL, ExactSpelling = false, SetLastError = true)]
        private static extern NTSTATUS D3DKMTEscape([In, Out] ref D3DKMT_ESCAPE escapeData);

        [DllImport(GDI32_DLL, ExactSpelling = false, SetLastError = true)]
        private static extern NTSTATUS D3DKMTCreateDevice([In, Out] ref D3DKMT_CREATEDEVICE pCreateDevice);

        /// <summary>
        /// Compared with the NTSTATUS from D3DKMTQueryAdapterInfo in QueryAdapterInfo&lt;T&gt;.
        /// </summary>
        public const uint STATUS_SUCCESS = 0x00000000;

        /// <summary>
        /// Returned negated (-22) by KmOpenAdapter and KmCreateDevice for an invalid index, a
        /// closed adapter or a failed native call.
        /// </summary>
        public const int EINVAL = 22;

        /// <summary>
        /// Passes the caller's buffer and size to the driver unchanged. The caller owns the memory
        /// and must keep it valid for the duration of the call.
        /// </summary>
        private static NTSTATUS QueryAdapterInfo(uint hAdapter, KMTQUERYADAPTERINFOTYPE Type,
            IntPtr pPrivateData, uint PrivateDataSize)
        {
            var queryAdapterInfoArgs = new D3DKMT_QUERYADAPTERINFO
            {
                Type = Type,
                hAdapter = hAdapter,
                pPrivateDriverData = pPrivateData,
                PrivateDriverDataSize = PrivateDataSize
            };
            return D3DKMTQueryAdapterInfo(ref queryAdapterInfoArgs);
        }

        /// <summary>
        /// Round-trips a structure through unmanaged memory. T is serialised with GetByteArray,
        /// copied into an HGlobal block of Marshal.SizeOf&lt;T&gt;() bytes, and that block's
        /// address and size are passed to the driver. The buffer is then read back into
        /// pDataStorage. The block is freed in finally on every path. The raw status is returned,
        /// so callers test it for 0.
        /// </summary>
        private static NTSTATUS QueryAdapterInfo<T>(uint hAdapter, KMTQUERYADAPTERINFOTYPE type, ref T pDataStorage)
        {
            var queryAdapterInfoArgs = new D3DKMT_QUERYADAPTERINFO
            {
                hAdapter = hAdapter,
                Type = type,
                PrivateDriverDataSize = (uint)Marshal.SizeOf<T>()
            };

            // If serialisation fails, GetByteArray returns a one-byte array. The following copy of
            // PrivateDriverDataSize bytes then throws, and the exception leaves this method after
            // finally frees the buffer.
            var rawData = GetByteArray(pDataStorage);
            var tmpPtr = Marshal.AllocHGlobal((int)queryAdapterInfoArgs.PrivateDriverDataSize);

            try
            {
                Marshal.Copy(rawData, 0, tmpPtr, (int)queryAdapterInfoArgs.PrivateDriverDataSize);
                queryAdapterInfoArgs.pPrivateDriverData = tmpPtr;

                var ret = D3DKMTQueryAdapterInfo(ref queryAdapterInfoArgs);
                if (ret == STATUS_SUCCESS)
                    pDataStorage = Marshal.PtrToStructure<T>(tmpPtr)!;

                // The buffer contents are copied back into rawData and decoded again with
                // GetStructure. This read-back runs whatever status the driver returned.
                Marshal.Copy(tmpPtr, rawData, 0, (int)queryAdapterInfoArgs.PrivateDriverDataSize);
                pDataStorage = GetStructure<T>(rawData)!;

                return ret;
            }
            finally
            {
                Marshal.FreeHGlobal(tmpPtr);
            }
        }
        
        /// <summary>
        /// Asks the selected adapter's driver how many GSC contexts are active. The handle is read
        /// from pState.Devices[pState.SelectedAdapter].hAdapter, so InitializeEscapeInterface must
        /// have succeeded first. Returns the count on status 0, returns 0 for any other status, and
        /// returns -1 if an exception was logged.
        /// </summary>
        public static int GetNumberOfGscContexts(ToolState pState)
        {
            try
            {
                // create escape call to determine number of active context's information

                var escapeData = new GFX_ESCAPE_FWU_QUERY_ACTIVE_CTX_COUNT_DATA();
                // With Pack = 1 this is 24 bytes. Header.Size is then 24 - 16 = 8, the payload
                // that follows the header.
                var queryCtxDataSize = (uint)Marshal.SizeOf(escapeData);
                escapeData.Common.Header.EscapeCode = GFX_ESCAPE_CODE_T.GFX_ESCAPE_FWU;
                escapeData.Common.EscapeCode = GFX_ESCAPE_FWU_CODE.GFX_ESCAPE_CODE_FWU_QUERY_ACTIVE_CTX_COUNT;
                escapeData.Common.Header.Size =
                    (queryCtxDataSize - (uint)Marshal.SizeOf(escapeData.Common.Header));

                // The size passed equals Marshal.SizeOf of the structure, so KmEscapeGeneric takes
                // its whole-structure path.
                var kmEscapeGenericRet =
                    KmEscapeGeneric(ref pState, ref escapeData, (uint)queryCtxDataSize);

                if (kmEscapeGenericRet == 0)
                {
                    return (int)escapeData.ActiveContextCount;
                }

                return 0;
            } 
            catch (Exception e)
            {
                Logger.Exception(e,"Something went wrong getting number of GSC active context");
            }

            return -1;
        }

        /// <summary>
        /// Reads up to numberOfCxts context records in one escape. The buffer is the fixed part of
        /// GFX_ESCAPE_FWU_QUERY_ACTIVE_CTX_INFO_DATA without its pointer field, followed by room
        /// for the records. After the call, RecordsFilled is read from the fixed part and that many
        /// 524-byte records are decoded from the bytes after offset 24. On an exception it logs and
        /// returns an empty list.
        /// </summary>
        public static List<GscContextInfo> GetGscContextInfo(ToolState pState, int numberOfCxts)
        {
            var ret = new List<GscContextInfo>();
            try
            {
                // In a 64-bit process with numberOfCxts = 2, this gives 32 + 524 × 2 - 8 = 1072
                // bytes, and Header.Size becomes 1072 - 16 = 1056.
                var queryCtxInfoDataSize = Marshal.SizeOf(typeof(GFX_ESCAPE_FWU_QUERY_ACTIVE_CTX_INFO_DATA)) +
                                           Marshal.SizeOf(typeof(GFX_ESCAPE_FWU_ACTIVE_CTX_REC)) * numberOfCxts -
                                           IntPtr.Size;

                GFX_ESCAPE_FWU_QUERY_ACTIVE_CTX_INFO_DATA escapeData =
                    new GFX_ESCAPE_FWU_QUERY_ACTIVE_CTX_INFO_DATA();

                escapeData.Common.Header.EscapeCode = GFX_ESCAPE_CODE_T.GFX_ESCAPE_FWU;
                escapeData.Common.EscapeCode = GFX_ESCAPE_FWU_CODE.GFX_ESCAPE_CODE_FWU_QUERY_ACTIVE_CTX_INFO;
                escapeData.Common.Header.Size = ((uint)queryCtxInfoDataSize -
                                                 (uint)Marshal.SizeOf(escapeData.Common.Header));

                // Built here rather than through KmEscapeGeneric because the records are read from
                // raw memory, not from a managed field. Like KmEscapeGeneric, it relies on the
                // hAdapter stored by InitializeEscapeInterface.
                var kmEscape = new D3DKMT_ESCAPE()
                {
                    hAdapter = pState.Devices[pState.SelectedAdapter].hAdapter,
                    Type = D3DKMT_ESCAPETYPE.D3DKMT_ESCAPE_DRIVERPRIVATE,
                    PrivateDriverDataSize = (uint)queryCtxInfoDataSize
                };

                var rawData = GetByteArrayWithSpecifiedSize(escapeData, queryCtxInfoDataSize);
                var tmpPtr = Marshal.AllocHGlobal((int)kmEscape.PrivateDriverDataSize);

                try
                {
                    Marshal.Copy(rawData, 0, tmpPtr, (int)kmEscape.PrivateDriverDataSize);
                    kmEscape.pPrivateDriverData = tmpPtr;
                    D3DKMTEscape(ref kmEscape);

                    // The fixed part is decoded again so that RecordsFilled holds the value the
                    // driver wrote.
                    escapeData =
                        Marshal.PtrToStructure<GFX_ESCAPE_FWU_QUERY_ACTIVE_CTX_INFO_DATA>(tmpPtr);

                    // Get contextInfo
                    var offset = Marshal.SizeOf(typeof(GFX_ESCAPE_FWU_QUERY_ACTIVE_CTX_INFO_DATA)) - IntPtr.Size;
                    // The stride between records, 524 bytes.
                    var structSize = Marshal.SizeOf(typeof(GFX_ESCAPE_FWU_ACTIVE_CTX_REC));
                    var p = tmpPtr;
                    // p now points at the first record, which is offset 24 in a 64-bit process
                    // because IntPtr.Size was subtracted.
                    p += offset;
                    GFX_ESCAPE_FWU_ACTIVE_CTX_REC cxtInfo;

                    // The loop count is the RecordsFilled value returned by the driver, not
                    // numberOfCxts.
                    for (int i = 0; i < escapeData.RecordsFilled; i++)
                    {
                        cxtInfo = Marshal.PtrToStructure<GFX_ESCAPE_FWU_ACTIVE_CTX_REC>(p);

                        GscContextInfo info = new GscContextInfo
                        {
                            ProcessId = cxtInfo.ProcessId,
                            ProcessName = new string(cxtInfo.ProcessName)
                        };

                        ret.Add(info);
                        p += structSize;
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(tmpPtr);
                }

                return ret;
            }
            catch (Exception e)
            {
                Logger.Exception(e,"Something went wrong while getting information about GSC context");
            }

            // Reached only after an exception has been logged.
            return new List<GscContextInfo>();
        }

        /// <summary>
        /// Throws when condition is false. The message goes through String.Format with ret as
        /// argument {0}. Callers catch the exception themselves, log it and return -1.
        /// </summary>
        private static void OK_OR_RETURN_MSG(bool condition, int ret, string message)
        {
            if (!condition)
                throw new Exception(String.Format(message, ret));
        }

        /// <summary>
        /// Opens the selected adapter and then creates a device on it, storing hAdapter and hDevice
        /// in pState.Devices[pState.SelectedAdapter]. The order is required: KmCreateDevice refuses
        /// an entry whose is_open is false. The opened handle remains in the entry for later escape
        /// calls. Returns 0 on success and -1 after logging any failure, including an out-of-range
        /// index that the List indexer rejects.
        /// </summary>
        public static int InitializeEscapeInterface(ref ToolState pState)
        {
            try
            {
                //open adapter
                var ret = KmOpenAdapter(ref pState, pState.SelectedAdapter);
                OK_OR_RETURN_MSG(ret == 0, ret, $"Failed to open selected adapter {pState.SelectedAdapter}\n");

                //create device
                ret = KmCreateDevice(ref pState, pState.SelectedAdapter);
                OK_OR_RETURN_MSG(ret == 0, ret, $"Failed to create device for selected adapter {pState.SelectedAdapter}\n");
                return 0;
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while initializing escape interface.");
            }

            return -1;
        }

        /// <summary>
        /// Builds a new ToolState by enumerating adapters. For each adapter it opens it by LUID,
        /// collects its information if the vendor matches, closes the opened handle and then closes
        /// the enumeration handle. Entries are stored with is_open false, so a later
        /// InitializeEscapeInterface reopens them by LUID. Returns null only when an exception was
        /// logged, and otherwise returns a state that may have an empty Devices list.
        /// </summary>
        public static ToolState? KmQueryDevices()
        {
            ToolState state = new ToolState();
            state.Devices = new List<PciDeviceData>();
            try
            {
                var enumAdapters = new D3DKMT_ENUMADAPTERS();
                D3DKMTEnumAdapters(ref enumAdapters);

                // NumAdapters bounds the loop because only that many Adapters entries were filled.
                for (var i = 0; i < enumAdapters.NumAdapters; i++)
                {
                    var pluidStruct = new D3DKMT_OPENADAPTERFROMLUID()
                    {
                        hAdapter = enumAdapters.Adapters[i].hAdapter,
                        AdapterLuid = enumAdapters.Adapters[i].AdapterLuid
                    };
                    var ret = D3DKMTOpenAdapterFromLuid(ref pluidStruct);
                    // The log shows HighPart in hex and then LowPart padded to 8 hex digits.
                    // HighPart 0 and LowPart 0x1a2b print as 0x000001a2b. The adapter is skipped,
                    // but its enumeration handle is still closed below.
                    if (ret != NTSTATUS.Code.STATUS_SUCCESS)
                    {
                        Logger.Error(
                            $"Failed to open 0x{pluidStruct.AdapterLuid.HighPart:x}{pluidStruct.AdapterLuid.LowPart:x08}, skipping.");
                    }
                    else
                    {
                        // The returned status is not used. An adapter whose queries fail, or whose
                        // vendor does not match, is simply absent from Devices.
                        QueryAdapterInfoFromLuid(ref enumAdapters, ref pluidStruct, ref state.Devices);
                        var closeAdapter = new D3DKMT_CLOSEADAPTER
                        {
                            hAdapter = pluidStruct.hAdapter
                        };
                        // This handle is not kept. Only the LUID in the stored entry is used to
                        // find the adapter again.
                        D3DKMTCloseAdapter(ref closeAdapter);
                    }
                    var closeEnumAdapter = new D3DKMT_CLOSEADAPTER
                    {
                        hAdapter = enumAdapters.Adapters[i].hAdapter
                    };
                    D3DKMTCloseAdapter(ref closeEnumAdapter);
                }

                return state;
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while quering devices using D3DKMTEnumAdapters.");
            }

            return null;
        }
        
        /// <summary>
        /// Runs a fixed chain of adapter queries on the opened handle and returns the first nonzero
        /// status, which leaves pDevices unchanged. If every query succeeds and the vendor ID
        /// equals PCI_DEV_VENDOR_INTEL, it appends one PciDeviceData entry. It returns 0 both when
        /// the entry is added and when the vendor does not match.
        /// </summary>
        private static uint QueryAdapterInfoFromLuid(ref D3DKMT_ENUMADAPTERS pEnumAdapters, ref D3DKMT_OPENADAPTERFROMLUID pLuid,
        ref List<PciDeviceData> pDevices)
        {
            uint ret;

            var adapterRegistryInfo = new D3DKMT_ADAPTERREGISTRYINFO();
            // The NTSTATUS is converted to uint so that each step can be tested against 0.
            ret = (uint)QueryAdapterInfo(pLuid.hAdapter, KMTQUERYADAPTERINFOTYPE.KMTQAITYPE_ADAPTERREGISTRYINFO,
                ref adapterRegistryInfo);
            if (ret != 0)
                return ret;

            var adapterAddress = new D3DKMT_ADAPTERADDRESS();
            ret = (uint)QueryAdapterInfo(pLuid.hAdapter, KMTQUERYADAPTERINFOTYPE.KMTQAITYPE_ADAPTERADDRESS,
                ref adapterAddress);
            if (ret != 0)
                return ret;


            // unused
            var guid = new Guid();
            ret = (uint)QueryAdapterInfo(pLuid.hAdapter, KMTQUERYADAPTERINFOTYPE.KMTQAITYPE_ADAPTERGUID, ref guid);
            if (ret != 0)
                return ret;

            var segmentSizeInfo = new D3DKMT_SEGMENTSIZEINFO();
            ret = (uint)QueryAdapterInfo(pLuid.hAdapter, KMTQUERYADAPTERINFOTYPE.KMTQAITYPE_GETSEGMENTSIZE,
                ref segmentSizeInfo);
            if (ret != 0)
                return ret;

            var adapterType = new D3DKMT_ADAPTERTYPE();
            ret = (uint)QueryAdapterInfo(pLuid.hAdapter, KMTQUERYADAPTERINFOTYPE.KMTQAITYPE_ADAPTERTYPE,
                ref adapterType);
            if (ret != 0)
                return ret;

            var physicalAdapterCount = new D3DKMT_PHYSICAL_ADAPTER_COUNT();

            ret = (uint)QueryAdapterInfo(pLuid.hAdapter, KMTQUERYADAPTERINFOTYPE.KMTQAITYPE_PHYSICALADAPTERCOUNT,
                ref physicalAdapterCount);
            if (ret != 0)
                return ret;

            var deviceIds = new D3DKMT_QUERY_DEVICE_IDS { DeviceIds = new D3DKMT_DEVICE_IDS() };

            // Tries physical adapter indices 0 through NumAdapters - 1 and stops at the first
            // query that returns 0. If none succeeds, ret keeps the last failure status, which is
            // returned below.
            for (uint j = 0; j < pEnumAdapters.NumAdapters; j++)
            {
                deviceIds.PhysicalAdapterIndex = j;
                ret = (uint)QueryAdapterInfo(pLuid.hAdapter, KMTQUERYADAPTERINFOTYPE.KMTQAITYPE_PHYSICALADAPTERDEVICEIDS,
                    ref deviceIds);
                if (ret == 0)
                    break;
            }

            if (ret != 0)
                return ret;

            // An adapter from another vendor is not an error. It returns 0 without adding an
            // entry.
            if (deviceIds.DeviceIds.VendorID != PCI_DEV_VENDOR_INTEL)
                return 0;

            // Each feature field keeps the masked bit. For Flags.Value 0x801, RenderSupported is
            // 0x1, ComputeOnly is 0x800, and all other fields are 0.
            var newPciData = new PciDeviceData
            {
                vendor_id = (ushort)deviceIds.DeviceIds.VendorID,
                dev_id = (ushort)deviceIds.DeviceIds.DeviceID,
                address = new AddressData
                {
                    bus = adapterAddress.BusNumber,
                    device = adapterAddress.DeviceNumber,
                    function = adapterAddress.FunctionNumber
                },
                adapter_name = adapterRegistryInfo.AdapterString,
                bios_name = adapterRegistryInfo.BiosString,
                dac_type = adapterRegistryInfo.DacType,
                chip_type = adapterRegistryInfo.ChipType,
                memory = new MemoryData
                {
                    dedicated_video_memory_size = new UIntPtr(segmentSizeInfo.DedicatedVideoMemorySize),
                    dedicated_system_memory_size = new UIntPtr(segmentSizeInfo.DedicatedSystemMemorySize),
                    shared_system_memory_size = new UIntPtr(segmentSizeInfo.SharedSystemMemorySize)
                },
                features = new PciDeviceData.FeaturesUnion
                {
                    features = new PciDeviceData.FeaturesStruct
                    {
                        RenderSupported = adapterType.Flags.Value & (uint)D3DKMT_ADAPTERTYPE_FLAGS.RenderSupported,
                        DisplaySupported = adapterType.Flags.Value & (uint)D3DKMT_ADAPTERTYPE_FLAGS.DisplaySupported,
                        SoftwareDevice = adapterType.Flags.Value & (uint)D3DKMT_ADAPTERTYPE_FLAGS.SoftwareDevice,
                        PostDevice = adapterType.Flags.Value & (uint)D3DKMT_ADAPTERTYPE_FLAGS.PostDevice,
                        HybridDiscrete = adapterType.Flags.Value & (uint)D3DKMT_ADAPTERTYPE_FLAGS.HybridDiscrete,
                        HybridIntegrated = adapterType.Flags.Value & (uint)D3DKMT_ADAPTERTYPE_FLAGS.HybridIntegrated,
                        IndirectDisplayDevice =
                            adapterType.Flags.Value & (uint)D3DKMT_ADAPTERTYPE_FLAGS.IndirectDisplayDevice,
                        Paravirtualized = adapterType.Flags.Value & (uint)D3DKMT_ADAPTERTYPE_FLAGS.Paravirtualized,
                        ACGSupported = adapterType.Flags.Value & (uint)D3DKMT_ADAPTERTYPE_FLAGS.ACGSupported,
                        SupportSetTimingsFromVidPn =
                            adapterType.Flags.Value & (uint)D3DKMT_ADAPTERTYPE_FLAGS.SupportSetTimingsFromVidPn,
                        Detachable = adapterType.Flags.Value & (uint)D3DKMT_ADAPTERTYPE_FLAGS.Detachable,
                        ComputeOnly = adapterType.Flags.Value & (uint)D3DKMT_ADAPTERTYPE_FLAGS.ComputeOnly,
                        Prototype = adapterType.Flags.Value & (uint)D3DKMT_ADAPTERTYPE_FLAGS.Prototype
                    }
                },
                luid = pLuid.AdapterLuid,
                is_open = false
            };
            pDevices.Add(newPciData);

            return 0;
        }

        /// <summary>
        /// Makes sure Devices[index] holds an open adapter handle. An entry already marked is_open
        /// returns 0 at once. Otherwise it enumerates again, opens the adapter whose LUID matches,
        /// stores the handle and writes the entry back. It returns -EINVAL if no LUID matches or
        /// the open fails. An index other than -1 that is outside the list throws from the List
        /// indexer.
        /// </summary>
        private static int KmOpenAdapter(ref ToolState pState, int index)
        {
            if (index == WIN_PCI_ADAPTER_INVALID)
                return -EINVAL;

            var pciData = pState.Devices[index];

            if (pciData.is_open)
                return 0;

            var enumAdapters = new D3DKMT_ENUMADAPTERS();
            D3DKMTEnumAdapters(ref enumAdapters);

            var openAdapter = false;

            for (uint i = 0; i < enumAdapters.NumAdapters; i++)
            {
                if (enumAdapters.Adapters[i].AdapterLuid.LowPart == pciData.luid.LowPart &&
                    enumAdapters.Adapters[i].AdapterLuid.HighPart == pciData.luid.HighPart)
                {
                    var pluidStruct = new D3DKMT_OPENADAPTERFROMLUID
                    {
                        hAdapter = enumAdapters.Adapters[i].hAdapter,
                        AdapterLuid = enumAdapters.Adapters[i].AdapterLuid
                    };

                    if (D3DKMTOpenAdapterFromLuid(ref pluidStruct) == NTSTATUS.Code.STATUS_SUCCESS)
                    {
                        openAdapter = true;
                        pciData.is_open = true;
                        pciData.hAdapter = pluidStruct.hAdapter;
                        // The entry is a copy, so it must be written back for is_open and hAdapter
                        // to persist.
                        pState.Devices[index] = pciData;
                        break;
                    }
                }
            }

            // Every enumeration handle is closed whether or not a match was found. The handle from
            // D3DKMTOpenAdapterFromLuid is separate and remains stored in the entry.
            for (uint i = 0; i < enumAdapters.NumAdapters; i++)
            {
                var closeAdapter = new D3DKMT_CLOSEADAPTER
                {
                    hAdapter = enumAdapters.Adapters[i].hAdapter
                };
                D3DKMTCloseAdapter(ref closeAdapter);
            }

            if (!openAdapter)
                return -EINVAL;

            return 0;
        }

        /// <summary>
        /// Creates a device on the adapter handle that KmOpenAdapter stored, and saves the returned
        /// hDevice into the entry. It returns -EINVAL for the sentinel index, an entry that is not
        /// open, or a failed native call.
        /// </summary>
        private static int KmCreateDevice(ref ToolState pState, int index)
        {
            if (index == WIN_PCI_ADAPTER_INVALID)
                return -EINVAL;

            var pciData = pState.Devices[index];
            if (!pciData.is_open)
                return -EINVAL;

            // Only hAdapter and LegacyMode = 0 are set. RequestVSync and the list fields default
            // to 0.
            var create = new D3DKMT_CREATEDEVICE
            {
                hAdapter = pciData.hAdapter,
                Flags = new D3DKMT_CREATEDEVICEFLAGS
                {
                    LegacyMode = 0
                }
            };

            if (D3DKMTCreateDevice(ref create) != NTSTATUS.Code.STATUS_SUCCESS)
                return -EINVAL;

            // update information to pState
            pciData.hDevice = create.hDevice;
            pState.Devices[index] = pciData;

            return 0;
        }

        /// <summary>
        /// Sends pGscEscapeData to the selected adapter's driver as a private escape of
        /// escapeDataSize bytes and decodes the buffer back into pGscEscapeData. When
        /// escapeDataSize equals Marshal.SizeOf of the data, the whole-structure helpers are used.
        /// Otherwise the helpers take the explicit size. The buffer is read back whatever status is
        /// returned, and the status is returned as int, 0 on success.
        /// </summary>
        private static int KmEscapeGeneric<T>(ref ToolState pState, ref T pGscEscapeData, uint escapeDataSize)
        {
            var kmEscape = new D3DKMT_ESCAPE
            {
                hAdapter = pState.Devices[pState.SelectedAdapter].hAdapter,
                Type = D3DKMT_ESCAPETYPE.D3DKMT_ESCAPE_DRIVERPRIVATE,
                PrivateDriverDataSize = escapeDataSize
            };

            // Marshal.SizeOf here receives the boxed value, so the result is the marshalled size
            // of its runtime type.
            var rawData = (uint)Marshal.SizeOf(pGscEscapeData!) == escapeDataSize
                ? GetByteArray(pGscEscapeData)
                : GetByteArrayWithSpecifiedSize(pGscEscapeData, (int)escapeDataSize);

            var tmpPtr = Marshal.AllocHGlobal((int)kmEscape.PrivateDriverDataSize);

            try
            {
                Marshal.Copy(rawData, 0, tmpPtr, (int)kmEscape.PrivateDriverDataSize);
                kmEscape.pPrivateDriverData = tmpPtr;

                var ret = D3DKMTEscape(ref kmEscape);
                // Copies the driver's output back so that the decoding below sees the updated
                // bytes.
                Marshal.Copy(tmpPtr, rawData, 0, (int)kmEscape.PrivateDriverDataSize);

                pGscEscapeData = (uint)Marshal.SizeOf(pGscEscapeData!) == escapeDataSize
                    ? GetStructure<T>(rawData)!
                    : GetStructureWithSpecifiedSize<T>(rawData, (int)escapeDataSize)!;

                return (int)ret;
            }
            finally
            {
                Marshal.FreeHGlobal(tmpPtr);
            }
        }

        /// <summary>
        /// Copies the first Marshal.SizeOf(T) bytes of rawData into a temporary HGlobal block and
        /// marshals them into a T. The block is freed on both the success and the failure path. If
        /// rawData is shorter, the copy throws, and the method logs the error and returns
        /// default(T).
        /// </summary>
        private static T? GetStructure<T>(byte[] rawData)
        {
            var buffer = IntPtr.Zero;
           
            try
            {
                var rawSize = Marshal.SizeOf(typeof(T));
                buffer = Marshal.AllocHGlobal(rawSize);
                Marshal.Copy(rawData, 0, buffer, rawSize);
                var retStructure = (T?)Marshal.PtrToStructure(buffer, typeof(T));
                Marshal.FreeHGlobal(buffer);
                return retStructure;
            }
            catch (Exception e)
            {
                if(buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);

                Logger.Exception(e, "Something went wrong while getting structure of " + typeof(T).Name);
            }

            return default;
        }
        
        /// <summary>
        /// Like GetStructure, but it copies rawSize bytes instead of the marshalled size of T
        /// before marshalling from the block. Failures are logged and return default(T).
        /// </summary>
        private static T? GetStructureWithSpecifiedSize<T>(byte[] rawData, int rawSize)
        {
            var buffer = IntPtr.Zero;
           
            try
            {
                buffer = Marshal.AllocHGlobal(rawSize);
                Marshal.Copy(rawData, 0, buffer, rawSize);
                var retStructure = (T?)Marshal.PtrToStructure(buffer, typeof(T));
                Marshal.FreeHGlobal(buffer);
                return retStructure;
            }
            catch (Exception e)
            {
                if(buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);

                Logger.Exception(e, "Something went wrong while getting byte array for " + typeof(T).Name);
            }

            return default;
        }

        /// <summary>
        /// Marshals item into a block of Marshal.SizeOf(T) bytes and returns a managed copy of
        /// those bytes. On failure it logs the error, frees the block and returns a one-byte array.
        /// Callers that then copy more bytes will throw.
        /// </summary>
        private static byte[] GetByteArray<T>(T item)
        {
            var buffer = IntPtr.Zero;
           
            try
            {
                int rawSize = Marshal.SizeOf(typeof(T));
                buffer = Marshal.AllocHGlobal(rawSize);
                // fDeleteOld is false because the block is newly allocated and holds no earlier
                // structure whose references would need freeing.
                Marshal.StructureToPtr(item!, buffer, false);
                var returnBytes = new byte[rawSize];
                Marshal.Copy(buffer, returnBytes, 0, rawSize);
                Marshal.FreeHGlobal(buffer);
                return returnBytes;
            }
            catch (Exception e)
            {
                if(buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);

                Logger.Exception(e, "Something went wrong while getting byte array for " + typeof(T).Name);
            }

            return new byte[1];
        }
        
        /// <summary>
        /// Like GetByteArray, but the block and the returned array are rawSize bytes long.
        /// GetGscContextInfo uses it to make a request buffer larger than the structure, with room
        /// for the records after the fixed part.
        /// </summary>
        private static byte[] GetByteArrayWithSpecifiedSize<T>(T item, int rawSize)
        {
            var buffer = IntPtr.Zero;
           
            try
            {
                buffer = Marshal.AllocHGlobal(rawSize);
                Marshal.StructureToPtr(item!, buffer, false);
                var returnBytes = new byte[rawSize];
                Marshal.Copy(buffer, returnBytes, 0, rawSize);
                Marshal.FreeHGlobal(buffer);
                return returnBytes;
            }
            catch (Exception e)
            {
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);

                Logger.Exception(e,
                    "Something went wrong while getting byte array with specified size for " +
                    typeof(T).Name);
            }

            return new byte[1];
        }
    }
}
