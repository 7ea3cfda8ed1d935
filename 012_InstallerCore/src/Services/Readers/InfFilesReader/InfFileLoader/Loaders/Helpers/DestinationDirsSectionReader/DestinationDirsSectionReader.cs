/*
 * Reads the DestinationDirs section of an opened INF file and wraps it, together with the file's
 * info set, in a DestinationDirsSection.
 */
using Installer.Core.Models.InfFileApiModels.Sections;
using Installer.Core.Models.InfFileApiModels.Sections.DestinationDirs;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;
using System;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.DestinationDirsSectionReader
{
    public class DestinationDirsSectionReader : IDestinationDirsSectionReader
    {
        public DestinationDirsSection Read(InfFileInfoSet infFileInfoSet)
        {
            try
            {
                if (infFileInfoSet == null)
                {
                    throw new ArgumentNullException(nameof(infFileInfoSet));
                }

                // GetInfSectionData logs its own errors and returns an empty section instead of
                // throwing, so a missing or unreadable section still produces a
                // DestinationDirsSection.
                return new DestinationDirsSection(
                    InfFileSectionReader.GetInfSectionData(infFileInfoSet, Models.InfFileApiModels.Sections.Constants.DestinationDirsSectionName),
                    infFileInfoSet);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while reading DestinationDirs section.");
                // Only a null argument, or an exception from the DestinationDirsSection
                // constructor, reaches here; it is logged and rethrown.
                throw;
            }
        }
    }
}
