/*
 * Turns a display setting into a code that joins width, height, bits per pixel and frame rate with
 * x. For example, 1920, 1080, 32 and 60 give 1920x1080x32x60, while a null setting or an exception
 * gives null.
 */
using System;
using Installer.Core.Models;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.SpecialModeServices.DisplaySettingService
{
    public class DisplaySettingDecoder : IDisplaySettingDecoder
    {
        public string? DecodeToResCode(DisplaySetting setting)
        {
            try
            {
                return setting == null ? null : string.Join('x', setting.Width, setting.Height, setting.BitsPerPixel, setting.FrameRate);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, "Something went wrong while decoding display setting code.");
            }

            return null;
        }
    }
}
