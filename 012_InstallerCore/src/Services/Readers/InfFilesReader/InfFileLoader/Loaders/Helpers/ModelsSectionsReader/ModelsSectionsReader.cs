/*
 * Flattens the models sections of every manufacturer entry into one list. For example, entries
 * holding two and one sections give three. A null section or a null entry list yields an empty
 * list, never null.
 */
using Installer.Core.Models.InfFileApiModels.Sections.Manufacturer;
using Installer.Core.Models.InfFileApiModels.Sections.Models;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.ModelsSectionsReader;

public class ModelsSectionsReader : IModelsSectionsReader
{
    public ICollection<ModelsSection> Read(ManufacturerSection? manufacturerSection)
    {
        var modelsSectionSet = manufacturerSection?
            .ManufacturerEntries?
            .SelectMany(ent => ent.ModelsSections).ToList();

        return modelsSectionSet ?? new List<ModelsSection>();
    }
}
