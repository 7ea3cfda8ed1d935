using Installer.Core.Models;

namespace Installer.Core.Services.SpecialModeServices.DisplaySettingService;

public interface IDisplaySettingReader
{
    ICollection<DisplaySetting> EnumAvailableDisplayModes();
    DisplaySetting? GetActualDisplaySetting();
}
