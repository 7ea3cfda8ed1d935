/*
 * Wraps the Manufacturer section of an INF file and exposes one ManufacturerEntry per directive,
 * each entry sharing the same file info.
 */
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using File = System.IO.File;

namespace Installer.Core.Models.InfFileApiModels.Sections.Manufacturer
{
    public class ManufacturerSection
    {
        private readonly SectionBase _sectionBase;
        private readonly InfFileInfoSet _infFileInfo;
        private ICollection<ManufacturerEntry> _manufacturerEntries = new List<ManufacturerEntry>();
        public ManufacturerSection(SectionBase? sectionBase, InfFileInfoSet? infFileInfo)
        {
            _sectionBase = sectionBase ?? throw new ArgumentNullException(nameof(sectionBase));
            _infFileInfo = infFileInfo ?? throw new ArgumentNullException(nameof(infFileInfo));
        }
        /// <summary>
        /// Matches a section only when its name equals Constants.ManufacturerSectionName and it
        /// holds at least one directive.
        /// </summary>
        public static Predicate<SectionBase> Condition => sec => sec.SectionName == Constants.ManufacturerSectionName && sec.Directives?.Count > 0;
        /// <summary>
        /// The list is cached only once it holds two or more entries; with fewer entries, each
        /// access rebuilds it from the directives.
        /// </summary>
        public virtual ICollection<ManufacturerEntry> ManufacturerEntries => _manufacturerEntries is { Count: >= 2 } ? _manufacturerEntries
            : (_manufacturerEntries = _sectionBase?.Directives?.Select(dir => new ManufacturerEntry(dir, _infFileInfo))?.Where(inst => inst is not null)?.ToList() ?? new List<ManufacturerEntry>());
    }
}
