/*
 * Base loader that sets IsIntelManufacturer by passing the Version section's Provider to the
 * manufacturer definer. CreateInfFilesFromPathsAsync keeps only the files where this flag ends up
 * true.
 */
using Installer.Core.Services.Readers.Helpers.ManufacturerDefiner;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.VersionSectionReader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.InfFileBaseLoader.Loaders;

public class ManufacturerLoader : IBaseLoader
{
    private readonly IManufacturerDefiner _manufacturerDefiner;
    private readonly IVersionSectionReader _versionSectionReader;

    public ManufacturerLoader(IManufacturerDefiner manufacturerDefiner,
        IVersionSectionReader versionSectionReader)
    {
        _manufacturerDefiner = manufacturerDefiner;
        _versionSectionReader = versionSectionReader;
    }

    public void LoadProperty(InfFileBase infFile)
    {
        if (infFile == null)
        {
            throw new ArgumentNullException(nameof(infFile));
        }

        // Reuses VersionSection when VersionSectionLoader ran earlier. Otherwise it reads the
        // section only for Provider and does not store it, so VersionSectionLoader still fills
        // that property.
        if (infFile.VersionSection == null)
        {
            var versionSection = _versionSectionReader.Read(infFile.InfFileInfoSet);
            infFile.IsIntelManufacturer = _manufacturerDefiner.IsIntelManufacturerName(versionSection.Provider);
        }
        else
        {
            infFile.IsIntelManufacturer = _manufacturerDefiner.IsIntelManufacturerName(
                infFile.VersionSection.Provider);
        }
    }
}
