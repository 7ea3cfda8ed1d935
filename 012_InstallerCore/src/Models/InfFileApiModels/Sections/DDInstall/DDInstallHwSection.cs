/*
 * Exposes the directives found in an INF DDInstall hardware section as five typed collections:
 * AddReg, Include, Needs, DelReg and BitReg. Each property filters the raw SectionBase.Directives
 * with that directive type's Condition check and wraps each match in the typed directive class.
 * The result is cached in a private list and returned on later reads. The collections are
 * independent of one another, so they can be read in any order.
 */
using Installer.Core.Models.InfFileApiModels.Directives;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Sections.DDInstall
{
    public class DDInstallHwSection : DDInstallSectionBase
    {
        /// <summary>
        /// Each field starts as an empty list, and a null or empty list counts as not yet built, so
        /// the first read of any property always scans the section.
        /// </summary>
        private ICollection<AddRegDirective> _addRegDirectives = new List<AddRegDirective>();
        private ICollection<IncludeDirective> _includeDirectives = new List<IncludeDirective>();
        private ICollection<NeedsDirective> _needsDirectives = new List<NeedsDirective>();
        private ICollection<DelRegDirective> _delRegDirectives = new List<DelRegDirective>();
        private ICollection<BitRegDirective> _bitRegDirectives = new List<BitRegDirective>();

        /// <summary>
        /// Nothing is parsed here; the directives are pulled from SectionBase only when a property
        /// is first read.
        /// </summary>
        public DDInstallHwSection(InfFileInfoSet infFileInfo, string sectionName) : base(infFileInfo, sectionName)
        {
        }

        public ICollection<AddRegDirective> AddRegDirectives
        {
            get
            {
                // Because a count of zero triggers a rebuild, a section with no AddReg lines is
                // rescanned on every read. A null SectionBase or Directives falls through ?? to a
                // fresh empty list.
                if (_addRegDirectives == null || _addRegDirectives.Count == 0)
                    _addRegDirectives = SectionBase?.Directives?
                        .Where(dir => AddRegDirective.Condition(dir))
                        .Select(dir => new AddRegDirective(dir, InfFileInfo))
                        .Where(dir => dir != null)
                        .ToList()
                        ?? new List<AddRegDirective>();
                return _addRegDirectives;
            }
        }
        public ICollection<IncludeDirective> Include
        {
            get
            {
                // Include and Needs entries are built from the raw directive alone, unlike the
                // registry directives, which also receive InfFileInfo.
                if (_includeDirectives == null || _includeDirectives.Count == 0)
                    _includeDirectives = SectionBase?.Directives?
                        .Where(dir => IncludeDirective.Condition(dir))
                        .Select(dir => new IncludeDirective(dir))
                        .Where(dir => dir != null)
                        .ToList()
                        ?? new List<IncludeDirective>();
                return _includeDirectives;
            }
        }

        public ICollection<NeedsDirective> Needs
        {
            get
            {
                if (_needsDirectives == null || _needsDirectives.Count == 0)
                    _needsDirectives = SectionBase?.Directives?
                        .Where(dir => NeedsDirective.Condition(dir))
                        .Select(dir => new NeedsDirective(dir))
                        .Where(dir => dir != null)
                        .ToList()
                        ?? new List<NeedsDirective>();
                return _needsDirectives;
            }
        }

        public ICollection<DelRegDirective> DelReg
        {
            get
            {
                if (_delRegDirectives == null || _delRegDirectives.Count == 0)
                    _delRegDirectives = SectionBase?.Directives?
                        .Where(dir => DelRegDirective.Condition(dir))
                        .Select(dir => new DelRegDirective(dir, InfFileInfo))
                        .Where(dir => dir != null)
                        .ToList()
                        ?? new List<DelRegDirective>();
                return _delRegDirectives;
            }
        }

        public ICollection<BitRegDirective> BitReg
        {
            get
            {
                // The cached list itself is returned, so a caller that adds to it changes what
                // later reads see, and once the list is non-empty the rescan stops.
                if (_bitRegDirectives == null || _bitRegDirectives.Count == 0)
                    _bitRegDirectives = SectionBase?.Directives?
                        .Where(dir => BitRegDirective.Condition(dir))
                        .Select(dir => new BitRegDirective(dir, InfFileInfo))
                        .Where(dir => dir != null)
                        .ToList()
                        ?? new List<BitRegDirective>();
                return _bitRegDirectives;
            }
        }
    }
}
