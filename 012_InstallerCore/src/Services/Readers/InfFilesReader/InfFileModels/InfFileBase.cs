using Installer.Core.Models.Enums;
using Installer.Core.Models.InfFileApiModels.Sections.DestinationDirs;
using Installer.Core.Models.InfFileApiModels.Sections.Manufacturer;
using Installer.Core.Models.InfFileApiModels.Sections.Models;
using Installer.Core.Models.InfFileApiModels.Sections.Version;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

public class InfFileBase
{
    protected InfFileBase()
    {
    }

    public InfFileInfoSet? InfFileInfoSet { get; set; }
    
    /// <summary>
    /// Gets all Models Sections specified in "InfFileInfo".
    /// </summary>
    public ICollection<ModelsSection>? ModelsSections { get; set; }
    
    /// <summary>
    /// Gets Destination Dirs Section specified in "InfFileInfo".
    /// </summary>
    public DestinationDirsSection? DestinationDirsSection { get; set; }
    
    /// <summary>
    /// Gets Manufacturer Section specified in "InfFileInfo".
    /// </summary>
    public ManufacturerSection? ManufacturerSection { get; set; }

    /// <summary>
    /// Gets Version Section specified in "InfFileInfo".
    /// </summary>
    public VersionSection? VersionSection { get; set; }

    /// <summary>
    /// Gets determined design type of the INF file.
    /// </summary>
    public InfFileDesignType DesignType { get; set; }

    /// <summary>
    /// Gets a value indicating whether the INF file is Intel manufacturer associated.
    /// </summary>
    public bool IsIntelManufacturer { get; set; }
    
    /// <summary>
    /// Gets path of the INF file.
    /// </summary>
    public virtual string? InfFilePath => InfFileInfoSet?.InfFilePath;

    /// <summary>
    /// Gets version parsed to <see cref="Version"/> specified in "VersionSection".
    /// </summary>
    public Version? Version => VersionSection?.DriverVer?.VersionNumber;

    /// <summary>
    /// Gets date specified in "VersionSection".
    /// </summary>
    public DateOnly? Date => VersionSection?.DriverVer?.VersionDate;
}
