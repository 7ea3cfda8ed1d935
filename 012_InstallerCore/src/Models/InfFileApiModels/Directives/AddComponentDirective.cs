/*
 * Exposes an AddComponent directive line as typed values: the first value is the component name,
 * the second holds optional numeric flags, and the third names a section. That section is read
 * from the INF file and wrapped as a ComponentInstallSection. Each value is parsed on first access
 * and then cached. A result that comes out null is not cached and is computed again on the next
 * access.
 */
using Installer.Core.Models.InfFileApiModels.Sections;
using Installer.Core.Models.InfFileApiModels.Sections.DDInstall;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Directives
{
    public sealed class AddComponentDirective
    {
        private readonly DirectiveBase _directiveBase;
        private readonly InfFileInfoSet _infFileInfo;

        private string _componentName;
        private int? _flags;

        private ComponentInstallSection _componentInstallSection;

        public AddComponentDirective([DisallowNull] DirectiveBase directiveBase, [DisallowNull] InfFileInfoSet infFileInfo)
        {
            _directiveBase = directiveBase;
            _infFileInfo = infFileInfo;
        }

        /// <summary>
        /// Matches only directives whose key equals the AddComponent key and that carry exactly
        /// three values, the layout the properties below index into.
        /// </summary>
        public static Predicate<DirectiveBase> Condition => (dir) => dir.Key == Constants.AddComponentDirectiveKey && dir.Values?.Count == 3;

        public string ComponentName => _componentName ??= _directiveBase?.Values?.ElementAtOrDefault(0);

        public int? Flags
        {
            get
            {
                // Only a parsed number is cached. An empty or missing second value leaves _flags
                // null, so the lookup repeats on every call. A string that Convert.ToInt32 cannot
                // parse in the given base throws out of this getter.
                if (!_flags.HasValue)
                {
                    string flagsStr = _directiveBase?.Values?.ElementAtOrDefault(1);

                    if (string.IsNullOrEmpty(flagsStr))
                    {
                        _flags = null;
                        return _flags;
                    }

                    _flags = Convert.ToInt32(flagsStr, Sections.Constants.PrefixedNumberBase);
                }

                return _flags;
            }
        }

        public ComponentInstallSection ComponentInstallSection => _componentInstallSection ??= GetComponentInstallSection();

        private ComponentInstallSection GetComponentInstallSection()
        {
            try
            {
                // ElementAt throws when there are fewer than three values, and the catch below
                // turns that into a logged null.
                string sectionName = _directiveBase?.Values?.ElementAt(2);

                if (string.IsNullOrEmpty(sectionName))
                {
                    return null;
                }

                // When the reader returns null, an empty SectionBase is used instead, so a
                // non-empty name still yields a ComponentInstallSection.
                SectionBase section = InfFileSectionReader.GetInfSectionData(_infFileInfo, sectionName, true) ?? new SectionBase();

                return new ComponentInstallSection(section);
            }
            catch (Exception e)
            {
                string componentNameLocal = ComponentName ?? "NULL";
                string infPath = _infFileInfo?.InfFilePath ?? "NULL";
                Logger.Exception(e, $"Something went wrong while getting component install section. Component name = \"{componentNameLocal}\", Inf path = \"{infPath}\".");
            }

            return null;
        }
    }
}
