/*
 * Wraps a CopyFiles section and exposes its name and one CopyFilesListEntry per directive. Entries
 * are built on first access by GetDelFilesListEntries. That method logs any exception and returns
 * null, so the property falls back to an empty list.
 */
using Installer.Core.Models.InfFileApiModels.Directives;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Files.CopyFiles
{
    public class CopyFilesSection
    {
        public CopyFilesSection(SectionBase sectionBase)
        {
            _sectionBase = sectionBase;
        }
        private readonly SectionBase _sectionBase;

        private string? _copyFilesSectionName;
        public string CopyFilesSectionName => _copyFilesSectionName ??= _sectionBase.SectionName;

        private ICollection<CopyFilesListEntry> _copyFilesListEntries = new List<CopyFilesListEntry>();
        public ICollection<CopyFilesListEntry> CopyFilesListEntries
        {
            get
            {
                // No null check is needed because the field is only ever assigned a non-null list.
                // An empty section is rebuilt on each read.
                if (_copyFilesListEntries.Count == 0)
                {
                    _copyFilesListEntries = GetDelFilesListEntries() ?? [];
                }
                return _copyFilesListEntries;
            }
        }

        private ICollection<CopyFilesListEntry>? GetDelFilesListEntries()
        {
            try
            {
                // Every directive becomes an entry, with no filtering. The entry constructor only
                // stores the directive, so each field is parsed later in the entry's own getters.
                return _sectionBase.Directives?
                    .Select(dir => (new CopyFilesListEntry(dir))).ToList() ?? [];
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            return null;
        }
    }
}
