/*
 * Exposes a section's component IDs and description by reading its directives lazily. The IDs are
 * the values of the first directive. The description is the joined values of the first directive
 * whose key matches the description key.
 */
using Installer.Core.Models.InfFileApiModels.Directives;

using DirectiveBase = Installer.Core.Models.InfFileApiModels.Directives.DirectiveBase;

namespace Installer.Core.Models.InfFileApiModels.Sections.DDInstall
{
    public class ComponentInstallSection
    {
        public ComponentInstallSection(SectionBase sectionBase)
        {
            _sectionBase = sectionBase;
        }
        private readonly SectionBase? _sectionBase;

        private ICollection<string>? _componentsIDs = [];
        public ICollection<string> ComponentsIDs
        {
            get
            {
                // An empty result counts as not loaded, so a first directive with no values is
                // looked up again on every read.
                if (_componentsIDs == null || _componentsIDs.Count == 0)
                {
                    _componentsIDs = _sectionBase!.Directives?.FirstOrDefault()?.Values ?? [];
                }
                return _componentsIDs;
            }
        }

        private string? _description;
        /// <summary>
        /// The key match is ordinal, so case must match exactly. A null result is not cached, so
        /// the search runs again on the next read.
        /// </summary>
        public string? Description => _description ??= _sectionBase?.Directives?.FirstOrDefault(dir => dir?.Key.Equals(Directives.Constants.DescriptionKey, StringComparison.Ordinal) ?? false)?.ValuesInString;
    }
}
