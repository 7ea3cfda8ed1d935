/*
 * Builds the add-component directives of a DDInstall components section from the section resolved
 * by its base class. It keeps only directives that pass AddComponentDirective.Condition and wraps
 * each with the INF file info.
 */
using Installer.Core.Models.InfFileApiModels.Directives;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;

namespace Installer.Core.Models.InfFileApiModels.Sections.DDInstall
{
    public class DDInstallComponentsSection(InfFileInfoSet infFileInfo, string sectionName) : DDInstallSectionBase(infFileInfo, sectionName)
    {
        private ICollection<AddComponentDirective> _addComponentsDirectives = new List<AddComponentDirective>();
        public ICollection<AddComponentDirective> AddComponentDirectives
        {
            get
            {
                // A count of zero is treated as not loaded, so a section with no matching
                // directives is filtered again on each access. A null section or directive list
                // yields an empty list.
                if (_addComponentsDirectives == null || _addComponentsDirectives.Count == 0)
                {
                    _addComponentsDirectives = SectionBase?.Directives?.
                        Where(dir => AddComponentDirective.Condition(dir)).
                        Select(dir => new AddComponentDirective(dir, InfFileInfo)).
                        Where(dir => dir != null).
                        ToList() ?? [];
                }
                return _addComponentsDirectives;
            }
        }
    }
}
