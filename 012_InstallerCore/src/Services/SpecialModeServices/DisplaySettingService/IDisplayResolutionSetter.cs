using Installer.Core.Models.Results;
using Installer.Core.Models;

namespace Installer.Core.Services.SpecialModeServices.DisplaySettingService;

public interface IDisplayResolutionSetter
{
    IOperationResult ApplyDisplaySetting(DisplaySetting setting);
}
