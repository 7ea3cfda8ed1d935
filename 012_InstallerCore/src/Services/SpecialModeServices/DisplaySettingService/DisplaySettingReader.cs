/*
 * Reads display modes through User32.SafeEnumDisplaySettings with a null device name and copies
 * each DEVMODE1 into a DisplaySetting. EnumAvailableDisplayModes asks for mode 0, then 1, 2 and
 * onwards until the call returns false. GetActualDisplaySetting asks once, with -1, for the mode
 * in use. Both methods catch exceptions, log them, and return an empty list or null.
 */
using System;
using System.Collections.Generic;
using Installer.Core.Models;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.User32Api;

namespace Installer.Core.Services.SpecialModeServices.DisplaySettingService
{
    public class DisplaySettingReader : IDisplaySettingReader
    {
        public ICollection<DisplaySetting> EnumAvailableDisplayModes()
        {
            try
            {
                User32.DEVMODE1 vDevMode = default;
                var modeNum = 0;
                var list = new List<DisplaySetting>();
                // The same vDevMode is reused for every index, and each mode's fields are copied
                // out before the next call. If index 0 already fails, the list is empty.
                while (User32.SafeEnumDisplaySettings(null, modeNum, ref vDevMode))
                {
                    list.Add(new DisplaySetting
                    {
                        Width = vDevMode.dmPelsWidth,
                        Height = vDevMode.dmPelsHeight,
                        BitsPerPixel = vDevMode.dmBitsPerPel,
                        FrameRate = vDevMode.dmDisplayFrequency
                    });
                    ++modeNum;
                }

                return list;
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, "Something went wrong while enumerating available display modes.");
            }

            return new List<DisplaySetting>();
        }

        public DisplaySetting? GetActualDisplaySetting()
        {
            try
            {
                Logger.Message("Setting display current settings.");
                User32.DEVMODE1 vDevMode = default;
                var result = User32.SafeEnumDisplaySettings(null, -1, ref vDevMode);

                // Built whether or not the call succeeded; on failure the fields hold whatever
                // vDevMode contains, and null is returned instead.
                var toReturn = new DisplaySetting
                {
                    Width = vDevMode.dmPelsWidth,
                    Height = vDevMode.dmPelsHeight,
                    BitsPerPixel = vDevMode.dmBitsPerPel,
                    FrameRate = vDevMode.dmDisplayFrequency
                };

                Logger.Message(result
                    ? "Setting current settings was successful."
                    : "Setting current settings was failed.");

                return result ? toReturn : null;
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, "Something went wrong while getting actual display settings");
            }

            return null;
        }
    }
}
