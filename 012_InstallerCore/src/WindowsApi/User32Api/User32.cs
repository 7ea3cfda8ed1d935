/*
 * user32 display-mode calls: list the modes of the primary display and change the current one.
 * The Safe* methods never throw: a failure (also a missing user32 on other systems) is false or a
 * failed result. Windows-only.
 */
using System.Runtime.InteropServices;
using Installer.Core.Models.Enums;
using Installer.Core.Models.Results;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.WindowsApi.User32Api
{
    /// <summary>
    /// SafeChangeDisplaySettings builds on SafeEnumDisplaySettings: it reads the current mode into
    /// a DEVMODE1, overrides resolution, colour depth and refresh rate, and maps the
    /// ChangeDisplaySettings code to an IOperationResult.
    /// </summary>
    public static class User32
    {
        /// <summary>The current mode for EnumDisplaySettings.</summary>
        public const int ENUM_CURRENT_SETTINGS = -1;

        /// <summary>
        /// dmFields bits naming which DEVMODE members ChangeDisplaySettings is to apply.
        /// </summary>
        private const int DM_BITSPERPEL = 0x00040000;
        private const int DM_PELSWIDTH = 0x00080000;
        private const int DM_PELSHEIGHT = 0x00100000;
        private const int DM_DISPLAYFREQUENCY = 0x00400000;

        /// <summary>
        /// CDS_TEST only checks whether the mode can be set, while CDS_UPDATEREGISTRY sets it and
        /// stores it in the registry.
        /// </summary>
        private const int CDS_UPDATEREGISTRY = 0x01;
        private const int CDS_TEST = 0x02;

        /// <summary>
        /// Any other ChangeDisplaySettings code, including the negative failure codes, ends in the
        /// FatalFailure arm of the switch in SafeChangeDisplaySettings.
        /// </summary>
        private const int DISP_CHANGE_SUCCESSFUL = 0;
        private const int DISP_CHANGE_RESTART = 1;

        /// <summary>DEVMODEW, with the printer fields of its first union.</summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEVMODE1
        {
            /// <summary>
            /// SizeConst 32 gives the fixed 32-character name arrays of DEVMODEW; changing it
            /// changes Marshal.SizeOf and so the dmSize sent to the API.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public short dmOrientation;
            public short dmPaperSize;
            public short dmPaperLength;
            public short dmPaperWidth;
            public short dmScale;
            public short dmCopies;
            public short dmDefaultSource;
            public short dmPrintQuality;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public short dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "EnumDisplaySettingsW")]
        private static extern bool EnumDisplaySettings(string? deviceName, int modeNum, ref DEVMODE1 devMode);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "ChangeDisplaySettingsW")]
        private static extern int ChangeDisplaySettings(ref DEVMODE1 devMode, int flags);

        /// <summary>
        /// Reads display mode modeNum (or ENUM_CURRENT_SETTINGS) of the device (null: the display of
        /// the calling thread) into devMode.
        /// </summary>
        public static bool SafeEnumDisplaySettings(string? deviceName, int modeNum, ref DEVMODE1 devMode)
        {
            try
            {
                // The ByValTStr fields are set to 32 characters before marshaling, and dmSize must
                // hold the marshaled size of the structure because the API reads it to know how
                // much of DEVMODE the caller supplied.
                devMode.dmDeviceName = new string(new char[32]);
                devMode.dmFormName = new string(new char[32]);
                devMode.dmSize = (short)Marshal.SizeOf<DEVMODE1>();
                return EnumDisplaySettings(deviceName, modeNum, ref devMode);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while enumerating display settings");
            }

            // False after a logged exception, the same value as a failed EnumDisplaySettings call.
            return false;
        }

        /// <summary>
        /// Tests and then applies the display mode; a mode that needs a restart gives a Reboot result.
        /// </summary>
        public static IOperationResult SafeChangeDisplaySettings(int width, int height, short bitsPerPixel, int frameRate)
        {
            try
            {
                DEVMODE1 devMode = default;
                // Starting from the current mode keeps every member this method does not set at
                // its current value, and without a readable current mode nothing is changed.
                if (!SafeEnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref devMode))
                {
                    return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure, resultMessage: "Cannot read the current display settings.");
                }

                devMode.dmPelsWidth = width;
                devMode.dmPelsHeight = height;
                devMode.dmBitsPerPel = bitsPerPixel;
                devMode.dmDisplayFrequency = frameRate;
                // Assigned rather than combined, so only these four members are taken from
                // devMode; for example 1920, 1080, 32 and 60 ask for a 1920x1080 mode at 32 bits
                // per pixel and 60 Hz.
                devMode.dmFields = DM_PELSWIDTH | DM_PELSHEIGHT | DM_BITSPERPEL | DM_DISPLAYFREQUENCY;

                // The apply call runs only when the test returns DISP_CHANGE_SUCCESSFUL; any other
                // test code skips it and goes straight to the switch.
                var result = ChangeDisplaySettings(ref devMode, CDS_TEST);
                if (result == DISP_CHANGE_SUCCESSFUL)
                {
                    result = ChangeDisplaySettings(ref devMode, CDS_UPDATEREGISTRY);
                }

                return result switch
                {
                    DISP_CHANGE_SUCCESSFUL => ResultHelpers.GetGeneralResult(OperationResult.Success, resultMessage: "Display settings changed."),
                    DISP_CHANGE_RESTART => ResultHelpers.GetGeneralResult(OperationResult.Success, RebootType.Reboot, "Display settings change needs a restart."),
                    _ => ResultHelpers.GetGeneralResult(OperationResult.FatalFailure, resultMessage: $"Display settings change failed with code {result}."),
                };
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while changing display settings");
            }

            // Only reached after an exception in the try block.
            return ResultHelpers.GetGeneralResult(OperationResult.FatalFailure, resultMessage: "Display settings change failed.");
        }
    }
}
