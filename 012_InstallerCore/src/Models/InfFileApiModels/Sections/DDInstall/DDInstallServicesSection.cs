/*
 * Models a DDInstall Services section and exposes its AddService, DelService, Include and Needs
 * directives as separate lists. Each list is picked out of the loaded section's directives with
 * that directive type's Condition predicate and wrapped in the matching directive class. A list is
 * built on first access and kept. A list that comes out empty is built again on every access,
 * because an empty cache counts as unfilled.
 */
using Installer.Core.Models.InfFileApiModels.Directives;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Sections.DDInstall
{
    public class DDInstallServicesSection : DDInstallSectionBase
    {
        /// <summary>
        /// These start empty so the first getter call fills them, and the getters treat an empty
        /// list the same as null.
        /// </summary>
        private ICollection<AddServiceDirective> _addServiceDirectives = new List<AddServiceDirective>();
        private ICollection<DelServiceDirective> _delServiceDirectives = new List<DelServiceDirective>();
        private ICollection<IncludeDirective> _includeDirectives = new List<IncludeDirective>();
        private ICollection<NeedsDirective> _needsDirectives = new List<NeedsDirective>();

        public DDInstallServicesSection([DisallowNull] InfFileInfoSet infFileInfo, [DisallowNull] string sectionName) : base(infFileInfo, sectionName)
        {
        }

        public ICollection<AddServiceDirective> AddServices
        {
            get
            {
                if (_addServiceDirectives is null || _addServiceDirectives.Count == 0)
                {
                    // Only AddServiceDirective receives the INF file info; the other three
                    // directive types are built from the directive line alone. When SectionBase or
                    // its Directives is null, the result is an empty list.
                    _addServiceDirectives = SectionBase?.Directives
                        ?.Where(dir => AddServiceDirective.Condition(dir))
                        .Select(dir => new AddServiceDirective(dir, InfFileInfo))
                        .Where(dir => dir != null).ToList()
                        ?? new List<AddServiceDirective>();
                }

                return _addServiceDirectives;
            }
        }

        public ICollection<DelServiceDirective> DelServices
        {
            get
            {
                if (_delServiceDirectives is null || _delServiceDirectives.Count == 0)
                {
                    _delServiceDirectives = SectionBase?.Directives
                        ?.Where(dir => DelServiceDirective.Condition(dir))
                        .Select(dir => new DelServiceDirective(dir))
                        .Where(dir => dir != null).ToList()
                        ?? new List<DelServiceDirective>();
                }

                return _delServiceDirectives;
            }
        }

        public ICollection<IncludeDirective> Include
        {
            get
            {
                if (_includeDirectives is null || _includeDirectives.Count == 0)
                {
                    _includeDirectives = SectionBase?.Directives
                        ?.Where(dir => IncludeDirective.Condition(dir))
                        .Select(dir => new IncludeDirective(dir))
                        .Where(dir => dir != null).ToList()
                        ?? new List<IncludeDirective>();
                }

                return _includeDirectives;
            }
        }

        public ICollection<NeedsDirective> Needs
        {
            get
            {
                if (_needsDirectives is null || _needsDirectives.Count == 0)
                {
                    // Matching Needs directives keep the order they have in the section, as the
                    // other three lists do.
                    _needsDirectives = SectionBase?.Directives
                        ?.Where(dir => NeedsDirective.Condition(dir))
                        .Select(dir => new NeedsDirective(dir))
                        .Where(dir => dir != null).ToList()
                        ?? new List<NeedsDirective>();
                }

                return _needsDirectives;
            }
        }
    }
}
