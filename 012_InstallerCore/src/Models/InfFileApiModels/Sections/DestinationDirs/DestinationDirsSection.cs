/*
 * Wraps a DestinationDirs section and turns its directives into DestinationDirsEntry objects that
 * share the INF file info. DefaultDestDir picks out the default-directory directive when it is the
 * first directive. DestinationDirsEntries lists every directive that passes
 * DestinationDirsEntry.Condition.
 */
using Installer.Core.Helpers;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using DirectiveBase = Installer.Core.Models.InfFileApiModels.Directives.DirectiveBase;

namespace Installer.Core.Models.InfFileApiModels.Sections.DestinationDirs
{
    public class DestinationDirsSection
    {
        public DestinationDirsSection(SectionBase sectionBase, InfFileInfoSet infFileInfo)
        {
            _sectionBase = sectionBase;
            _infFileInfo = infFileInfo;
        }
        private readonly SectionBase? _sectionBase;
        private readonly InfFileInfoSet? _infFileInfo;

        private DestinationDirsEntry? _defaultDestDir;

        public DestinationDirsEntry? DefaultDestDir
        {
            get
            {
                // The default is recognised only when the first directive's key matches
                // DefaultDestDirName, ignoring case, and its joined values pass the integer check.
                // A default placed later in the section is not found.
                if (_sectionBase?.Directives?.FirstOrDefault() != null && _sectionBase.Directives.FirstOrDefault()!.Key.Equals(Constants.DefaultDestDirName, StringComparison.OrdinalIgnoreCase) && (_sectionBase.Directives.FirstOrDefault()?.ValuesInString is string valuesInString && GeneralHelpers.TryParseIntNoOutput(valuesInString)))
                {
                    // Because the first directive already matched, this search returns that same
                    // directive. A new entry is built on each read where the check passes;
                    // otherwise the last stored value, initially null, is returned.
                    DirectiveBase? defaultDestDirDirective = _sectionBase.Directives!.FirstOrDefault(dir => dir.Key.Equals(Constants.DefaultDestDirName, StringComparison.OrdinalIgnoreCase));
                    _defaultDestDir = new(defaultDestDirDirective!, _infFileInfo!);
                }
                return _defaultDestDir;
            }
        }
        private ICollection<DestinationDirsEntry> _fileListSections = new List<DestinationDirsEntry>();
        public ICollection<DestinationDirsEntry> DestinationDirsEntries
        {
            get
            {
                // An empty list is treated as not loaded, so a section with no qualifying
                // directives is filtered again on every read.
                if (_fileListSections == null || _fileListSections.Count == 0)
                {
                    _fileListSections = _sectionBase?.Directives.
                        Where(dir => DestinationDirsEntry.Condition(dir)).
                        Select(dir => new DestinationDirsEntry(dir, _infFileInfo!)).
                        Where(ent => ent != null).
                        ToList() ?? [];
                }
                return _fileListSections;
            }
        }
    }
}
