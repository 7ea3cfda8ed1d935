using Installer.Core.Models.Enums;
using Installer.Core.Models.InfFileApiModels.Sections.DestinationDirs;
using Installer.Core.Models.InfFileApiModels.Sections.Manufacturer;
using Installer.Core.Models.InfFileApiModels.Sections.Models;
using Installer.Core.Models.InfFileApiModels.Sections.Version;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

/// <summary>
/// An INF file read into the model; the setup class tells which kind (display, media ...) it is.
/// </summary>
public interface IInfFile
{
    DeviceSetupClassType SetupClassType { get; }
    InfFileInfoSet? InfFileInfoSet { get; set; }
    ICollection<ModelsSection>? ModelsSections { get; set; }
    DestinationDirsSection? DestinationDirsSection { get; set; }
    ManufacturerSection? ManufacturerSection { get; set; }
    VersionSection? VersionSection { get; set; }
    InfFileDesignType DesignType { get; set; }
    bool IsIntelManufacturer { get; set; }
    string? InfFilePath { get; }
    Version? Version { get; }
    DateOnly? Date { get; }
}
