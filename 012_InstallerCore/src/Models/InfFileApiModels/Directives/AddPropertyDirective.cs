/*
 * Turns an AddProperty directive into AddPropertySection objects, one per value, treating each
 * value as a section name looked up in the INF file. The list is built on first access. It is
 * rebuilt whenever it is empty or holds only nulls, so a directive that resolves to nothing is
 * read again on every access.
 */
using Installer.Core.Models.InfFileApiModels.Sections;
using Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Property.AddProperty;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Directives
{
    public class AddPropertyDirective
    {
        private readonly DirectiveBase _directiveBase;
        private readonly InfFileInfoSet _infFileInfo;

        private ICollection<AddPropertySection> _addPropertySections = new List<AddPropertySection>();

        public AddPropertyDirective([DisallowNull] DirectiveBase directiveBase, [DisallowNull] InfFileInfoSet infFileInfo)
        {
            _directiveBase = directiveBase;
            _infFileInfo = infFileInfo;
        }

        public static Predicate<DirectiveBase> Condition => (dir) =>
        {
            // A null or empty key is rejected up front. After that the key must match ordinally,
            // so a key that differs only in letter case does not match, and at least one section
            // name must follow.
            if (!string.IsNullOrEmpty(dir.Key))
            {
                bool keyMatches = dir?.Key?.Equals(Constants.AddPropertyDirectiveKey, StringComparison.Ordinal) ?? false;
                return keyMatches && dir?.Values?.Count > 0;
            }

            return false;
        };

        public ICollection<AddPropertySection> AddPropertySections
        {
            get
            {
                if (_addPropertySections is null || _addPropertySections.Count == 0 || _addPropertySections.All(sec => sec is null))
                {
                    _addPropertySections = GetAddPropertySections();
                }

                return _addPropertySections;
            }
        }

        private ICollection<AddPropertySection> GetAddPropertySections()
        {
            try
            {
                // Each name is resolved in value order, and the reader's result, which may be
                // null, is passed straight to the AddPropertySection constructor. A null Values
                // list yields an empty list.
                List<AddPropertySection> addPropertySections = _directiveBase?.Values?
                  .Select(name => InfFileSectionReader.GetInfSectionData(_infFileInfo, name, true)).ToList()?
                  .Select(sec => new AddPropertySection(sec)).Where(sec => sec is not null).ToList()
                  ?? new List<AddPropertySection>();

                return addPropertySections;
            }
            catch (Exception e)
            {
                // Any failure during lookup or wrapping is logged and drops every section of the
                // directive. It returns an empty list, which the getter tries to rebuild on the
                // next access.
                Logger.Exception(e);
            }

            return new List<AddPropertySection>();
        }
    }
}
