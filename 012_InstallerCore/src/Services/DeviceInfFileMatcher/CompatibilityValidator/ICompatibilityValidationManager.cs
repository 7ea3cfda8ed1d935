using Installer.Core.Models.InfFileApiModels.Sections.Models;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Services.DeviceInfFileMatcher.CompatibilityValidator;

/// <summary>
/// Tells which INF files support a device: a Models entry of a Models section that applies to this
/// system names one of the device's ids.
/// </summary>
public interface ICompatibilityValidationManager
{
    /// <summary>The INF files that support the device.</summary>
    IEnumerable<IInfFile> SelectInfsThatSupportDevice(IDevice device, IEnumerable<IInfFile> infFiles);

    /// <summary>The Models entry of the INF file that matches the device best, or null.</summary>
    ModelsEntry? MatchingModelsEntryForDevice(IDevice device, IInfFile infFile);

    /// <summary>The best matching Models entry and the Models section it is in, or nulls.</summary>
    (ModelsEntry? ModelsEntry, ModelsSection? ModelsSection) MatchingModelsEntryForDeviceWithModelSection(IDevice device, IInfFile infFile);
}
