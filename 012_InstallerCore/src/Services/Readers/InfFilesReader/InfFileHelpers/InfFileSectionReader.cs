/*
 * Static helpers that read INF sections through the SetupApi wrappers. GetInfSectionData walks a
 * section from its first line to its last and turns each line into a DirectiveBase tagged with the
 * section name. IsSectionEmpty and IsSectionExist both depend on GetLineCount, where -1 marks a
 * missing section and 0 an empty one. GetInstallSectionNames collects install-section names from a
 * file's already-loaded models entries. Each method logs exceptions and returns a fallback (an
 * empty section, null or an empty list) instead of rethrowing. Callers can tell failure from a
 * real empty result only by those fallback values.
 */
using Installer.Core.Models.InfFileApiModels.Directives;
using Installer.Core.Models.InfFileApiModels.Sections;
using Installer.Core.Models.InfFileApiModels.Sections.Models;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.SetupApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers
{
    public static class InfFileSectionReader
    {
        /// <summary>
        /// isKeyField is passed unchanged to every GetSectionLine call.
        /// </summary>
        public static SectionBase GetInfSectionData(InfFileInfoSet infInfoSet, string sectionName, bool isKeyField = true)
        {
            var directives = new List<DirectiveBase>();

            try
            {
                if (sectionName == null)
                {
                    throw new ArgumentNullException(nameof(sectionName));
                }

                if (infInfoSet == null)
                {
                    throw new ArgumentNullException(nameof(infInfoSet));
                }

                var linesCount = SetupApi.GetLineCount(infInfoSet.InfHandle, sectionName);

                // Covers both a missing section (-1) and an empty one (0); the returned section
                // keeps the name but gets no directives assigned.
                if (linesCount < 1)
                {
                    return new SectionBase() { SectionName = sectionName };
                }

                // The first line is read separately because FindNextLine only moves forward from
                // the current line context.
                var lineStruct = SetupApi.FindFirstLine(infInfoSet.InfHandle, sectionName);

                var directiveBase = SetupApi.GetSectionLine(ref lineStruct, isKeyField);

                if (directiveBase != null)
                {
                    directiveBase.SectionName = sectionName;

                    directives.Add(directiveBase);
                }

                // linesCount is passed to FindNextLine, which returns false at the end, ending the
                // walk.
                while (SetupApi.FindNextLine(ref lineStruct, linesCount))
                {
                    var newDir = SetupApi.GetSectionLine(ref lineStruct, isKeyField);

                    // Lines for which GetSectionLine returns null are skipped, so the directive
                    // count can be lower than linesCount.
                    if (newDir != null)
                    {
                        newDir.SectionName = sectionName;

                        directives.Add(newDir);
                    }
                }

                return new SectionBase()
                {
                    SectionName = sectionName,
                    Directives = directives
                };
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong during getting INF section data. INF file: \"{infInfoSet?.InfFilePath ?? "NULL"}\", section name: \"{sectionName}\"");
            }

            // On failure the returned section has no name, unlike the empty-section result above.
            return new SectionBase();
        }

        public static bool? IsSectionEmpty(IntPtr infHandle, string sectionName)
        {
            try
            {
                if (sectionName == null)
                {
                    throw new ArgumentNullException(nameof(sectionName));
                }

                // Only a count of 0 gives true; a missing section (-1) gives false, not null.
                if (SetupApi.GetLineCount(infHandle, sectionName) == 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong while checking if section is empty. SectionName = \"{sectionName ?? "NULL"}\".");
            }

            return null;
        }

        public static bool? IsSectionExist(IntPtr infHandle, string sectionName)
        {
            try
            {
                if (sectionName == null)
                {
                    throw new ArgumentNullException(nameof(sectionName));
                }

                // Any count other than -1, including 0, counts as existing.
                if (SetupApi.GetLineCount(infHandle, sectionName) == -1)
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong while checking if section exists. SectionName = \"{sectionName ?? "NULL"}\".");
            }

            return null;
        }

        public static ICollection<string> GetInstallSectionNames(IInfFile infFile)
        {
            try
            {
                if (infFile == null)
                {
                    throw new ArgumentNullException(nameof(infFile));
                }

                var installSections = new List<string>();

                // A file with no models sections yields an empty list rather than an error.
                var modelsSectionEntries = infFile
                    .ModelsSections?
                    .SelectMany(s => s.ModelsEntries) ?? new List<ModelsEntry>();

                foreach (var modelsEntry in modelsSectionEntries)
                {
                    // Null entries and entries without an install-section name are skipped;
                    // repeated names are kept, once for each entry that has them.
                    if (modelsEntry != null && !string.IsNullOrEmpty(modelsEntry.InstallSectionName))
                    {
                        installSections.Add(modelsEntry.InstallSectionName);
                    }
                }

                return installSections;
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong while getting install section name. InfFilePath = \"{infFile?.InfFilePath ?? "NULL"}\".");
            }

            return new List<string>();
        }
    }
}
