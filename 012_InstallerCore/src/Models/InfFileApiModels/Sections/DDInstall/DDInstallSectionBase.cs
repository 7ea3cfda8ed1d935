/*
 * Base for the DDInstall section models: it holds the INF file info and a section name, loads that
 * section's data on first use, and classifies the section as the main install section or a
 * decorated variant. The classification is cached once found. While it stays Unknown it is
 * recomputed on every access, and an exception fixes it at Error.
 */
using Installer.Core.Models.Enums;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Sections.DDInstall
{
    [SuppressMessage("Minor Code Smell", "S3442:\"abstract\" classes should not have \"public\" constructors", Justification = "Should be public since extending inf section classes are in different assembly.")]
    public class DDInstallSectionBase : IDdInstallSection
    {
        private readonly string _sectionName;

        private SectionBase _sectionBase;

        private DDInstallSectionType _ddInstallSectionType = DDInstallSectionType.Unknown;

        protected DDInstallSectionBase(InfFileInfoSet infFileInfo, string sectionName)
        {
            InfFileInfo = infFileInfo ?? throw new ArgumentNullException(nameof(infFileInfo));
            _sectionName = sectionName ?? throw new ArgumentNullException(nameof(sectionName));
        }

        /// <summary>
        /// Comes from the loaded section data rather than the constructor argument, so it is null
        /// whenever the reader returns no section.
        /// </summary>
        public virtual string SectionName => SectionBase?.SectionName;

        public virtual DDInstallSectionType DDInstallSectionType
        {
            get
            {
                if (_ddInstallSectionType is DDInstallSectionType.Unknown)
                {
                    try
                    {
                        // The main test uses the constructor's name, while the suffix test below
                        // uses the name from the loaded data.
                        if (IsMainDdInstallSection(_sectionName))
                        {
                            return _ddInstallSectionType = DDInstallSectionType.Main;
                        }

                        // Enum values are tried in their defined order, and the first whose name
                        // ends the section name, ignoring case, wins; for example
                        // Install.NT.Services ends with Services. With no match the field stays
                        // Unknown.
                        foreach (DDInstallSectionType type in Enum.GetValues(typeof(DDInstallSectionType)).Cast<DDInstallSectionType>())
                        {
                            string typeStr = type.ToString();
                            bool result = SectionName?.EndsWith(typeStr, StringComparison.OrdinalIgnoreCase) ?? false;

                            if (result)
                            {
                                return _ddInstallSectionType = type;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string sectionInfo = SectionName ?? "NULL";
                        string infPath = InfFileInfo?.InfFilePath ?? "NULL";
                        Logger.Exception(e, $"Something went wrong while getting DDInstallSection type. Section name = \"{sectionInfo}\", Inf path = \"{infPath}\".");
                        return _ddInstallSectionType = DDInstallSectionType.Error;
                    }
                }

                return _ddInstallSectionType;
            }
        }

        public virtual InfFileInfoSet InfFileInfo { get; }

        public virtual SectionBase SectionBase => _sectionBase ??= InfFileSectionReader.GetInfSectionData(InfFileInfo, _sectionName, true);

        private bool IsMainDdInstallSection(string sectionName)
        {
            // A section is main when it exists and no dot remains after removing one trailing .NT
            // or .NT-plus-architecture suffix. Install.NTamd64 becomes Install and is main, while
            // Install.NT.HW keeps its dots and is not.
            return IsSectionExist(sectionName) && !System.Text.RegularExpressions.Regex.Replace(sectionName, @"\.NT(x86|ia64|amd64|arm|arm64)?$", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Contains('.', StringComparison.OrdinalIgnoreCase);
        }

        private bool IsSectionExist(string sectionName)
        {
            // A null answer from the reader counts as missing.
            return InfFileSectionReader.IsSectionExist(InfFileInfo.InfHandle, sectionName).GetValueOrDefault();
        }
    }
}
