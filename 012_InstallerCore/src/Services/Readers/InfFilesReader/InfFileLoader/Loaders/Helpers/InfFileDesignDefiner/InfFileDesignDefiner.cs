/*
 * Decides an INF file's design from the directive key names in its package-info section. A key
 * equal to "DCH" gives Dch, and otherwise a key equal to "DC" gives Dc. A missing section, neither
 * key, or any error gives Unknown, and errors are logged rather than thrown.
 */
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfFileApiModels.Sections;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.InfFileDesignDefiner
{
    public class InfFileDesignDefiner : IInfFileDesignDefiner
    {
        public InfFileDesignType Define(InfFileInfoSet infFileInfoSet)
        {
            try
            {
                if (infFileInfoSet == null)
                {
                    throw new ArgumentNullException(nameof(infFileInfoSet));
                }

                // A null result from the existence check, meaning the check failed, is treated as
                // a missing section.
                if (InfFileSectionReader.IsSectionExist(infFileInfoSet.InfHandle, Models.InfFileApiModels.Sections.Constants.PackageInfoSectionName).GetValueOrDefault())
                {
                    var packageInfoDirectivesKeys = GetPackageInfoDirectiveKeys(infFileInfoSet);

                    // DCH is tested first, so a section holding both keys is reported as Dch.
                    if (IsDch(packageInfoDirectivesKeys))
                    {
                        return InfFileDesignType.Dch;
                    }
                    else if (IsDc(packageInfoDirectivesKeys))
                    {
                        return InfFileDesignType.Dc;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while reading design of the INF file.");
            }

            return InfFileDesignType.Unknown;
        }

        private static bool IsDch(ICollection<string> packageInfoDirectivesKeys)
        {
            // Whole-key, case-insensitive match: "dch" matches, while "DCHU" does not.
            return packageInfoDirectivesKeys.Any(key => key.Equals("DCH", StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsDc(ICollection<string> packageInfoDirectivesKeys)
        {
            return packageInfoDirectivesKeys.Any(key => key.Equals("DC", StringComparison.OrdinalIgnoreCase));
        }

        private static ICollection<string> GetPackageInfoDirectiveKeys(InfFileInfoSet infFileInfoSet)
        {
            // Only the keys are kept; directive values do not affect the design.
            return InfFileSectionReader
                .GetInfSectionData(infFileInfoSet, Models.InfFileApiModels.Sections.Constants.PackageInfoSectionName)
                .Directives
                .Select(dir => dir.Key)
                .ToList();
        }
    }
}
