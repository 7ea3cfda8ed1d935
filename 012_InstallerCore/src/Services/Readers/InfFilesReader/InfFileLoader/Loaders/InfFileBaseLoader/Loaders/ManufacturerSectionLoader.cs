/*
 * Base loader that stores the file's Manufacturer section on InfFileBase.ManufacturerSection,
 * where ModelsSectionsLoader can reuse it.
 */
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.ManufacturerSectionReader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.InfFileBaseLoader.Loaders;

public class ManufacturerSectionLoader : IBaseLoader
{
    private readonly IManufacturerSectionReader _manufacturerSectionReader;

    public ManufacturerSectionLoader(IManufacturerSectionReader manufacturerSectionReader)
    {
        _manufacturerSectionReader = manufacturerSectionReader;
    }

    public void LoadProperty(InfFileBase infFile)
    {
        if (infFile == null)
        {
            throw new ArgumentNullException(nameof(infFile));
        }

        // Read errors propagate here, because ManufacturerSectionReader logs and rethrows them.
        infFile.ManufacturerSection = _manufacturerSectionReader.Read(infFile.InfFileInfoSet);
    }
}
