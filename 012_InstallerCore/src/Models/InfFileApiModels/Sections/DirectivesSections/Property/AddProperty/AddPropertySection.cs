/*
 * Splits a section's directives into two lazily built lists, property-by-name entries and
 * property-by-GUID entries. Each entry type's Condition picks the directives, and each match is
 * wrapped in a new entry. A null directive collection gives an empty list.
 */
using Installer.Core.Models.InfFileApiModels.Directives;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Property.AddProperty
{
    public class AddPropertySection
    {
        private readonly SectionBase _sectionBase;
        public AddPropertySection(SectionBase sectionBase)
        {
            _sectionBase = sectionBase;
        }

        private ICollection<AddPropertyNameEntry>? _addPropertyNameEntries = new List<AddPropertyNameEntry>();
        public ICollection<AddPropertyNameEntry> AddPropertyNameEntries
        {
            get
            {
                // An empty list counts as unbuilt, so a section with no matching directives is
                // filtered again on every access. A filled list is returned as it is, even if the
                // section's directives change later.
                if (_addPropertyNameEntries == null || _addPropertyNameEntries.Count == 0)
                {
                    _addPropertyNameEntries = _sectionBase.Directives?.Where(
                        (DirectiveBase dir) =>
                        {
                            return AddPropertyNameEntry.Condition.Invoke(dir);
                        })
                        .Select((DirectiveBase dir) =>
                        {
                            return new AddPropertyNameEntry(dir);
                        })
                        .Where(file => file != null).ToList() ?? new List<AddPropertyNameEntry>();
                }

                return _addPropertyNameEntries;
            }
        }

        private ICollection<AddPropertyGuidEntry>? _addPropertyGuidEntries = new List<AddPropertyGuidEntry>();
        public ICollection<AddPropertyGuidEntry> AddPropertyGuidEntries
        {
            get
            {
                // Uses the same build rule as the name list. The GUID condition requires values 1
                // and 2 and the name condition requires them empty, so a directive lands in at
                // most one of the two lists.
                if (_addPropertyGuidEntries == null || _addPropertyGuidEntries.Count == 0)
                {
                    _addPropertyGuidEntries = _sectionBase.Directives?.Where(
                        (DirectiveBase dir) =>
                        {
                            return AddPropertyGuidEntry.Condition.Invoke(dir);
                        })
                        .Select((DirectiveBase dir) =>
                        {
                            return new AddPropertyGuidEntry(dir);
                        })
                        .Where(file => file != null).ToList() ?? new List<AddPropertyGuidEntry>();
                }

                return _addPropertyGuidEntries;
            }
        }
    }
}
