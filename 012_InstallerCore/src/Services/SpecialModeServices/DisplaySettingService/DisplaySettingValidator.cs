/*
 * Accepts a display setting only if it equals one of the modes the reader enumerates, using
 * DisplaySetting.Equals for the match. A null setting, an exception or an empty enumeration all
 * give false.
 */
using System;
using System.Linq;
using Installer.Core.Models;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.SpecialModeServices.DisplaySettingService
{
    public class DisplaySettingValidator : IDisplaySettingValidator
    {
        private readonly IDisplaySettingReader _displaySettingReader;

        public DisplaySettingValidator(IDisplaySettingReader displaySettingReader)
        {
            _displaySettingReader = displaySettingReader ?? throw new ArgumentNullException(nameof(displaySettingReader));
        }

        public bool IsSettingValid(DisplaySetting setting)
        {
            try
            {
                if (setting == null)
                    throw new ArgumentNullException(nameof(setting));

                var availableDisplaySettings = _displaySettingReader.EnumAvailableDisplayModes();
                // A fresh enumeration runs on each call, so the check reflects the modes available
                // at that moment.
                var isContains = availableDisplaySettings.Any(setting.Equals);
                return isContains;
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, "Something went wrong while validating display setting");
            }

            return false;
        }
    }
}
