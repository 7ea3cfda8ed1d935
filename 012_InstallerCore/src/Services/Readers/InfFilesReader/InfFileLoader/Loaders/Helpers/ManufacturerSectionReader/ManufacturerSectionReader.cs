/*
 * Reads the Manufacturer section of an opened INF into a ManufacturerSection, which also receives
 * the info set itself. A null info set or any read error is logged and rethrown, so the method
 * either returns a section or throws.
 */
using Installer.Core.Models.InfFileApiModels.Sections.Manufacturer;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.ManufacturerSectionReader;

public class ManufacturerSectionReader : IManufacturerSectionReader
{
    public ManufacturerSection? Read(InfFileInfoSet infFileInfoSet)
    {
        try
        {
            if (infFileInfoSet == null)
            {
                throw new ArgumentNullException(nameof(infFileInfoSet));
            }

            // ModelsSectionsLoader calls this again only when ManufacturerSection has not been
            // stored yet.
            return new ManufacturerSection(
                InfFileSectionReader.GetInfSectionData(infFileInfoSet, Models.InfFileApiModels.Sections.Constants.ManufacturerSectionName,
                    true), infFileInfoSet);
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while reading Manufacturer section.");
            throw;
        }
    }
}
