/*
 * Wraps a DelFiles section and turns each of its directives into a DelFilesListEntry. The entries
 * are built on first access and kept once the list is non-empty. Condition tells callers whether a
 * section has any directives to wrap.
 */
using Installer.Core.Models.InfFileApiModels.Directives;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Files.DelFiles
{
    public class DelFilesSection
    {
        public DelFilesSection(SectionBase sectionBase)
        {
            _sectionBase = sectionBase;
        }

        /// <summary>
        /// A null directive collection makes the lifted comparison false, so such a section is
        /// rejected the same way as an empty one.
        /// </summary>
        public static Predicate<SectionBase> Condition => sec => sec.Directives?.Count > 0;
        private readonly SectionBase _sectionBase;

        private ICollection<DelFilesListEntry> _delFilesListEntries = new List<DelFilesListEntry>();
        public ICollection<DelFilesListEntry> DelFilesListEntries
        {
            get
            {
                if (_delFilesListEntries == null || _delFilesListEntries.Count == 0)
                {
                    _delFilesListEntries = GetDelFilesListEntries() ?? [];
                }
                return _delFilesListEntries;
            }
        }

        /// <summary>
        /// Any exception is logged and null is returned. The property turns that into an empty
        /// list, which is rebuilt on the next read.
        /// </summary>
        private ICollection<DelFilesListEntry>? GetDelFilesListEntries()
        {
            try
            {
                // Builds one entry per directive, keeping the order of the directives.
                return _sectionBase.Directives?
                    .Select(dir => (new DelFilesListEntry(dir)))
                    .Where(dir => dir != null)
                    .ToList() ?? [];
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            return null;
        }
    }
}
