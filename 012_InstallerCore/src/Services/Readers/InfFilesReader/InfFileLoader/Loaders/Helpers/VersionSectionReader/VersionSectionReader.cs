/*
 * Reads the Version section of an opened INF into a VersionSection. A null info set or any read
 * error is logged and rethrown, so callers get either a section or an exception.
 */
using Installer.Core.Models.InfFileApiModels.Sections.Version;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.VersionSectionReader;

public class VersionSectionReader : IVersionSectionReader
{
    public VersionSection Read(InfFileInfoSet infFileInfoSet)
    {
        try
        {
            if (infFileInfoSet == null)
            {
                throw new ArgumentNullException(nameof(infFileInfoSet));
            }
            
            // VersionSectionLoader stores this result, and ManufacturerLoader calls this only when
            // no section is stored yet.
            return new VersionSection(InfFileSectionReader.GetInfSectionData(infFileInfoSet, Models.InfFileApiModels.Sections.Constants.VersionSectionName, true));
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while reading Version section.");
            throw;
        }
    }
}
