using Installer.Core.Models;

namespace Installer.Core.Services.SpecialModeServices.DisplaySettingService;

public interface IDisplaySettingValidator
{
    bool IsSettingValid(DisplaySetting setting);
}
