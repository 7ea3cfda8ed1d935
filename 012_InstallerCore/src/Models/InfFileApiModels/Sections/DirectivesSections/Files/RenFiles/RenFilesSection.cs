/*
 * Turns every directive of a section into a RenFileListEntry, with no filtering, and hands the
 * entries out as a lazily built list. Building runs inside a try block, so an exception is logged
 * and the getter falls back to an empty list.
 */
using Installer.Core.Models.InfFileApiModels.Directives;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Files.RenFiles
{
    public class RenFilesSection
    {
        private readonly SectionBase _sectionBase;
        public RenFilesSection(SectionBase sectionBase)
        {
            _sectionBase = sectionBase;
        }
        private ICollection<RenFileListEntry>? _renFilesListEntries = new List<RenFileListEntry>();
        public ICollection<RenFileListEntry> RenFilesListEntries
        {
            get
            {
                // A list that came out empty counts as not yet built, so a section with no
                // directives is scanned again on every access. A non-empty list is kept, and later
                // changes to the directives are not seen.
                _renFilesListEntries = _renFilesListEntries == null || _renFilesListEntries.Count == 0
                    ? GetRenFilesListEntries() ?? new List<RenFileListEntry>()
                    : _renFilesListEntries;
                return _renFilesListEntries;
            }
        }

        private ICollection<RenFileListEntry>? GetRenFilesListEntries()
        {
            try
            {
                return _sectionBase.Directives?.Select((DirectiveBase dir) =>
                {
                    return new RenFileListEntry(dir);
                })
                .Where(dir => dir != null)
                .ToList() ?? new List<RenFileListEntry>();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            return null;
        }
    }
}
