/*
 * Classifies a display INF file's purpose within a DCH graphics package. If the package-info
 * section exists, the value of its "Type" directive decides between Integrated, Discrete and
 * Unified. If that directive is missing, or the section is missing and a path is known, the bare
 * file name is matched against a fixed list; only this path can give OneCore or Legacy. Errors are
 * logged and turned into Unknown instead of being passed on.
 */
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfFileApiModels.Sections;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;
using System;
using System.IO;
using System.Linq;

namespace Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers.GfxPurposeDefiner
{
    public class GfxDchPurposeDefiner : IGfxDchPurposeDefiner
    { 
        /// <summary>
        /// The directive key and these type values are compared case-insensitively, and the value
        /// is trimmed first.
        /// </summary>
        private const string InfTypeDirectiveName = "Type";

        private const string UnifiedInfTypeName = "Unified";
        private const string IntegratedInfTypeName = "Integrated";
        private const string DiscreteInfTypeName = "Discrete";

        public GfxDchInfFilePurpose Define(DisplayInfFile infFile)
        {
            try
            {
                if (infFile.InfFileInfoSet == null)
                {
                    throw new ArgumentException("The provided INF file is invalid. The \"InfFileInfoSet\" is NULL.");
                }

                // IsSectionExist returns null when its check fails; GetValueOrDefault treats that
                // as false, so the file-name route is taken.
                if (InfFileSectionReader.IsSectionExist(infFile.InfFileInfoSet.InfHandle, Models.InfFileApiModels.Sections.Constants.PackageInfoSectionName).GetValueOrDefault())
                {
                    // SingleOrDefault throws if the section holds more than one "Type" directive;
                    // the outer catch then turns this into Unknown.
                    var typeDirective = InfFileSectionReader
                        .GetInfSectionData(infFile.InfFileInfoSet, Models.InfFileApiModels.Sections.Constants.PackageInfoSectionName)
                        .Directives
                        .SingleOrDefault(k => k.Key.Equals(InfTypeDirectiveName, StringComparison.OrdinalIgnoreCase));

                    if (typeDirective == null) // Package section exists, but the "Type" directive does not.
                    {
                        return DefineInfPurposeByFileName(infFile);
                    }

                    var nameValue = typeDirective?.ValuesInString;

                    if (nameValue == null) // Package section and the directive exist, but the directive has no value.
                    {
                        return GfxDchInfFilePurpose.Unknown;
                    }
                    else // Package section, the directive and the value exist.
                    {
                        return SelectInfFilePurpose(nameValue);
                    }
                }
                else // Package section does not exist.
                {
                    // Without a path there is nothing to match, so control falls through to the
                    // final Unknown.
                    if (infFile is { InfFilePath: not null })
                    {
                        return DefineInfPurposeByFileName(infFile);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while defining DCH INF file purpose");
            }

            return GfxDchInfFilePurpose.Unknown;
        }

        /// <summary>
        /// Compares only the file name, with no directory, for an exact case-insensitive match. For
        /// example, "C:\drv\IIGD_DCH_D.INF" gives Discrete, and any other name gives Unknown.
        /// </summary>
        private static GfxDchInfFilePurpose DefineInfPurposeByFileName(DisplayInfFile infFile)
        {
            // A null path makes Path.GetFileName return null; the following Equals call then
            // throws, and Define's catch turns that into Unknown.
            var infFileName = Path.GetFileName(infFile.InfFilePath!);

            if (infFileName.Equals("iigd_dch.inf", StringComparison.OrdinalIgnoreCase))
            {
                return GfxDchInfFilePurpose.Unified;
            }

            if (infFileName.Equals("iigd_dch_i.inf", StringComparison.OrdinalIgnoreCase))
            {
                return GfxDchInfFilePurpose.Integrated;
            }

            if (infFileName.Equals("iigd_dch_d.inf", StringComparison.OrdinalIgnoreCase))
            {
                return GfxDchInfFilePurpose.Discrete;
            }

            if (infFileName.Equals("iigd_oc.inf", StringComparison.OrdinalIgnoreCase))
            {
                return GfxDchInfFilePurpose.OneCore;
            }

            if (infFileName.Equals("igdlh64.inf", StringComparison.OrdinalIgnoreCase))
            {
                return GfxDchInfFilePurpose.Legacy;
            }

            return GfxDchInfFilePurpose.Unknown;
        }

        /// <summary>
        /// For example, " integrated " is trimmed to "integrated" and gives Integrated. A value
        /// such as "OneCore" is not recognised here and gives Unknown.
        /// </summary>
        private static GfxDchInfFilePurpose SelectInfFilePurpose(string nameValue)
        {
            var value = nameValue.Trim();

            if (value.Equals(IntegratedInfTypeName, StringComparison.OrdinalIgnoreCase))
            {
                return GfxDchInfFilePurpose.Integrated;
            }
            else if (value.Equals(DiscreteInfTypeName, StringComparison.OrdinalIgnoreCase))
            {
                return GfxDchInfFilePurpose.Discrete;
            }
            else if (value.Equals(UnifiedInfTypeName, StringComparison.OrdinalIgnoreCase))
            {
                return GfxDchInfFilePurpose.Unified;
            }

            return GfxDchInfFilePurpose.Unknown;
        }
    }
}
