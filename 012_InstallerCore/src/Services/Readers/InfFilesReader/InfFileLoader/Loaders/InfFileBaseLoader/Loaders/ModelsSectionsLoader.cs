/*
 * Base loader that fills ModelsSections with every models section listed under the file's
 * Manufacturer section. It reuses ManufacturerSection when that is already stored, and otherwise
 * reads a temporary one.
 */
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.ManufacturerSectionReader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.ModelsSectionsReader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.InfFileBaseLoader.Loaders;

public class ModelsSectionsLoader : IBaseLoader
{
    private readonly IModelsSectionsReader _modelsSectionsReader;
    private readonly IManufacturerSectionReader _manufacturerSectionReader;

    public ModelsSectionsLoader(IModelsSectionsReader modelsSectionsReader,
        IManufacturerSectionReader manufacturerSectionReader)
    {
        _modelsSectionsReader = modelsSectionsReader;
        _manufacturerSectionReader = manufacturerSectionReader;
    }

    public void LoadProperty(InfFileBase infFile)
    {
        if (infFile == null)
        {
            throw new ArgumentNullException(nameof(infFile));
        }

        // The locally read section is not stored, which leaves ManufacturerSection to
        // ManufacturerSectionLoader. On a null result, ModelsSections is left as it was.
        if (infFile.ManufacturerSection == null)
        {
            var manSection = _manufacturerSectionReader.Read(infFile.InfFileInfoSet);
            if (manSection != null)
            {
                infFile.ModelsSections = _modelsSectionsReader.Read(manSection);
            }
        }
        else
        {
            infFile.ModelsSections = _modelsSectionsReader.Read(infFile.ManufacturerSection);    
        }
    }
}
