/*
 * Wraps a parsed directive whose key is the DelProperty key and maps each of its values, read as a
 * section name, to a DelPropertySection built from the INF data set. Condition screens directives
 * before one is wrapped, and DelPropertySections builds the list lazily on first access. Failures
 * are logged and produce an empty list rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Property.DelProperty;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfFileApiModels.Directives
{
    public class DelPropertyDirective
    {
        private readonly DirectiveBase _directiveBase;
        private readonly InfFileInfoSet _infFileInfo;
        private ICollection<DelPropertySection> _delPropertySections = new List<DelPropertySection>();

        public DelPropertyDirective(DirectiveBase directiveBase, InfFileInfoSet infFileInfo)
        {
            _directiveBase = directiveBase;
            _infFileInfo = infFileInfo;
        }

        /// <summary>
        /// Accepts only a non-empty key equal to the DelProperty key by ordinal, case-sensitive
        /// comparison, with one or more values. A null value collection yields false.
        /// </summary>
        public static Predicate<DirectiveBase> Condition =>
            dir =>
                !string.IsNullOrEmpty(dir.Key) &&
                (dir.Key?.Equals(Constants.DelPropertyDirectiveKey, StringComparison.Ordinal) ?? false) &&
                dir.Values?.Count > 0;

        public ICollection<DelPropertySection> DelPropertySections
        {
            get
            {
                // An empty list counts as not yet loaded, so the sections are read again on each
                // access until at least one is produced.
                if (_delPropertySections == null || _delPropertySections.Count == 0)
                    _delPropertySections = GetDelPropertySections();

                return _delPropertySections;
            }
        }

        private ICollection<DelPropertySection> GetDelPropertySections()
        {
            try
            {
                // Unlike the DelFiles and RenFiles readers, this one calls the section reader with
                // isKeyField set to true. All reads complete at the first ToList, before any
                // section object is constructed.
                var result = _directiveBase.Values?
                    .Select(name => InfFileSectionReader.GetInfSectionData(_infFileInfo, name, isKeyField: true))
                    .ToList()
                    .Select(sec => new DelPropertySection(sec))
                    .Where(file => file != null)
                    .ToList();

                result ??= new List<DelPropertySection>(); // if list is null, return an empty list to prevent null exceptions
                return result;
            }
            catch (Exception exc)
            {
                // An exception from any single section discards every section of this directive,
                // and the caller gets an empty list.
                Logger.Exception(exc);
            }

            return new List<DelPropertySection>(); // return an empty list if an exception is caught
        }
    }
}
