/*
 * Builds two lazily filled lists from a section's directives, deletion-by-name entries and
 * deletion-by-GUID entries, each chosen with its entry type's Condition. A null directive
 * collection gives an empty list. For example, an unkeyed directive whose first value is GUID text
 * and whose second value is an id qualifies for both lists.
 */
using Installer.Core.Models.InfFileApiModels.Directives;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Property.DelProperty
{
    public class DelPropertySection
    {
        private readonly SectionBase _sectionBase;
        public DelPropertySection(SectionBase sectionBase)
        {
            _sectionBase = sectionBase;
        }

        private ICollection<DelPropertyNameEntry>? _delPropertyNameEntries = new List<DelPropertyNameEntry>();
        public ICollection<DelPropertyNameEntry> DelPropertyNameEntries
        {
            get
            {
                // An empty list is treated as unbuilt and filtered again on every access. A filled
                // list is returned unchanged, even if the directives change later.
                if (_delPropertyNameEntries == null || _delPropertyNameEntries.Count == 0)
                {
                    _delPropertyNameEntries = _sectionBase.Directives?.Where(
                        (DirectiveBase dir) =>
                        {
                            return DelPropertyNameEntry.Condition.Invoke(dir);
                        })
                        .Select((DirectiveBase dir) =>
                        {
                            return new DelPropertyNameEntry(dir);
                        })
                        .Where(file => file != null).ToList() ?? new List<DelPropertyNameEntry>();
                }

                return _delPropertyNameEntries;
            }
        }

        private ICollection<DelPropertyGuidEntry>? _delPropertyGuidEntries = new List<DelPropertyGuidEntry>();
        public ICollection<DelPropertyGuidEntry> DelPropertyGuidEntries
        {
            get
            {
                // Any directive that passes the GUID condition also passes the looser name
                // condition, so such a directive appears in both lists, wrapped by two separate
                // entry objects.
                if (_delPropertyGuidEntries == null || _delPropertyGuidEntries.Count == 0)
                {
                    _delPropertyGuidEntries = _sectionBase.Directives?.Where(
                        (DirectiveBase dir) =>
                        {
                            return DelPropertyGuidEntry.Condition.Invoke(dir);
                        })
                        .Select((DirectiveBase dir) =>
                        {
                            return new DelPropertyGuidEntry(dir);
                        })
                        .Where(file => file != null).ToList() ?? new List<DelPropertyGuidEntry>();
                }

                return _delPropertyGuidEntries;
            }
        }
    }
}
