/*
 * Builds DDInstall section objects for an INF file: it checks that a named section exists, works
 * out its type from the name, and creates the class registered for that type, falling back to
 * DDInstallGeneralSection. CreateAllDDInstallSections starts from a base install section name and
 * picks its architecture-decorated form. It then gathers the main section, followed by each
 * existing companion section named after a section type. Missing or empty names are logged and
 * then thrown as exceptions before any object is built.
 */
using Installer.Core.Models.Enums;
using Installer.Core.Services.DeviceInfFileMatcher.CompatibilityValidator;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Sections.DDInstall.Factory
{
    public class DDInstallFactory : IDdInstallFactory
    {
        /// <summary>
        /// Used for every type that has no entry in the map below, including Unknown.
        /// </summary>
        private static readonly Func<InfFileInfoSet, string, IDdInstallSection> DefaultDdInstallSectionCreationFunc = (infInfo, secName) => new DDInstallGeneralSection(infInfo, secName);

        /// <summary>
        /// Static and shared by all factories; only Components, HW, Main and Services get a
        /// dedicated class.
        /// </summary>
        private static readonly Dictionary<DDInstallSectionType, Func<InfFileInfoSet, string, IDdInstallSection>> DdInstallSectionCreationDefinitions = new()
        {
            {DDInstallSectionType.Components, (infInfo, secName) => new DDInstallComponentsSection(infInfo, secName) },
            {DDInstallSectionType.HW, (infInfo, secName) => new DDInstallHwSection(infInfo, secName) },
            {DDInstallSectionType.Main, (infInfo, secName) => new DDInstallSection(infInfo, secName) },
            {DDInstallSectionType.Services, (infInfo, secName) => new DDInstallServicesSection(infInfo, secName) },
        };

        private readonly InfFileInfoSet _infFileInfo;
        /// <summary>
        /// Holds the enum values in Enum.GetValues order, which fixes both the suffix-matching
        /// order and the order of companion sections in the result.
        /// </summary>
        private readonly ICollection<DDInstallSectionType> _ddInstallSectionTypes = Enum.GetValues(typeof(DDInstallSectionType)).Cast<DDInstallSectionType>().ToList();

        public DDInstallFactory(InfFileInfoSet infFileInfo)
        {
            _infFileInfo = infFileInfo;
        }

        public IDdInstallSection CreateDDInstallSection(string sectionName)
        {
            // Throws before the type is worked out, so an empty or nonexistent name never reaches
            // a constructor.
            VerifyPossibilityOfSectionCreation(sectionName);

            DDInstallSectionType sectionType = GetDdInstallSectionType(sectionName);

            if (!DdInstallSectionCreationDefinitions.ContainsKey(sectionType))
            {
                return DefaultDdInstallSectionCreationFunc(_infFileInfo, sectionName);
            }

            return DdInstallSectionCreationDefinitions[sectionType](_infFileInfo, sectionName);
        }

        public ICollection<IDdInstallSection> CreateAllDDInstallSections(string mainSectionName)
        {
            // As Windows does: the section decorated with this machine's architecture first ([Install.NTamd64], [Install.NT]).
            mainSectionName = new[] { mainSectionName + ".NT" + CompatibilityValidationManager.ThisArchitecture, mainSectionName + ".NT" }.FirstOrDefault(IsSectionExist) ?? mainSectionName;
            // If neither decorated candidate exists, the undecorated name is kept and must exist
            // itself, or this throws.
            VerifyPossibilityOfSectionCreation(mainSectionName);

            List<IDdInstallSection> sections = new();

            IDdInstallSection mainSection = CreateDDInstallSection(mainSectionName);

            sections.Add(mainSection);

            // The main section is first in the list, and companions follow in enum order. For main
            // name Install.NTamd64 and type Services, the candidate is Install.NTamd64.Services,
            // which is added only if the file has it.
            foreach (DDInstallSectionType type in _ddInstallSectionTypes)
            {
                IDdInstallSection section = TryCreateDdInstallSectionForSingleSectionType(mainSectionName, type);

                if (section != null)
                {
                    sections.Add(section);
                }
            }

            return sections;
        }

        private static void LogSectionDoesNotExist(string sectionName)
        {
            Logger.Error($"The specified section name does not exist. Section name = \"{sectionName ?? "NULL"}\".");
        }

        private static void LogSectionIsNullOrEmpty(string sectionName)
        {
            Logger.Error($"The specified sectionName is NULL or empty. Section name = \"{sectionName ?? "NULL"}\".");
        }

        private IDdInstallSection TryCreateDdInstallSectionForSingleSectionType(string mainSectionName, DDInstallSectionType sectionType)
        {
            // Main is already in the list and Unknown names no real section, so both are skipped;
            // every other value, Error included, is probed by name.
            if (sectionType is DDInstallSectionType.Main or
                DDInstallSectionType.Unknown)
            {
                return null;
            }

            string sectionTypeStr = sectionType.ToString();

            string sectionName = string.Join(".", mainSectionName, sectionTypeStr);
            bool sectionExist = IsSectionExist(sectionName);

            if (!sectionExist)
            {
                return null;
            }

            return CreateDDInstallSection(sectionName);
        }

        private void VerifyPossibilityOfSectionCreation(string sectionName)
        {
            // Logs before throwing, so the failing name is recorded even if a caller catches the
            // exception.
            if (string.IsNullOrEmpty(sectionName))
            {
                LogSectionIsNullOrEmpty(sectionName);
                throw new ArgumentException("The specified section name is null or empty.");
            }

            if (!IsSectionExist(sectionName))
            {
                LogSectionDoesNotExist(sectionName);
                throw new InvalidOperationException($"The specified section does not exist. Section name = \"{sectionName}\".");
            }
        }

        private DDInstallSectionType GetDdInstallSectionType(string sectionName)
        {
            try
            {
                // Same main-section rule as in DDInstallSectionBase. Here, though, a failure or a
                // missing match yields Unknown, and Unknown is built with the general class.
                if (IsMainDdInstallSection(sectionName))
                {
                    return DDInstallSectionType.Main;
                }

                foreach (DDInstallSectionType type in _ddInstallSectionTypes)
                {
                    string typeStr = type.ToString();

                    // The first suffix match in enum order wins, ignoring case, so a name such as
                    // Install.NT.Components maps to Components.
                    if (sectionName.EndsWith(typeStr, StringComparison.OrdinalIgnoreCase))
                    {
                        return type;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }

            return DDInstallSectionType.Unknown;
        }

        private bool IsMainDdInstallSection(string sectionName)
        {
            return IsSectionExist(sectionName) && !System.Text.RegularExpressions.Regex.Replace(sectionName, @"\.NT(x86|ia64|amd64|arm|arm64)?$", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Contains('.', StringComparison.OrdinalIgnoreCase);
        }

        private bool IsSectionExist(string sectionName)
        {
            // Asks the reader through the INF handle, and a null answer is taken as false.
            return InfFileSectionReader.IsSectionExist(_infFileInfo.InfHandle, sectionName).GetValueOrDefault();
        }
    }
}
