/*
 * Wraps a parsed directive whose key is the DelReg key and resolves each of its values, read as a
 * section name, to a DelRegistrySection from the INF data set. Condition picks matching
 * directives, and DelRegistrySections builds the list on first access and keeps it while it is
 * non-empty. Errors are logged with a message and turn into an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Registry.DelRegistry;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfFileApiModels.Directives
{
    public class DelRegDirective
    {
        private readonly DirectiveBase _directiveBase;
        private readonly InfFileInfoSet _infFileInfo;
        private ICollection<DelRegistrySection> _delRegistrySections = new List<DelRegistrySection>();

        public DelRegDirective(DirectiveBase directiveBase, InfFileInfoSet infFileInfo)
        {
            _directiveBase = directiveBase;
            _infFileInfo = infFileInfo;
        }

        /// <summary>
        /// Uses string equality, which is ordinal, and reads Values.Count without a null check.
        /// This relies on DirectiveBase replacing null values with an empty list. A null Key simply
        /// fails the equality test.
        /// </summary>
        public static Predicate<DirectiveBase> Condition =>
            dir =>
                dir.Key == Constants.DelRegDirectiveKey &&
                dir.Values.Count > 0;

        public ICollection<DelRegistrySection> DelRegistrySections
        {
            get
            {
                // Because an empty list is treated as not loaded, a directive that resolves to no
                // sections is read again on every access.
                if (_delRegistrySections == null || _delRegistrySections.Count == 0)
                    _delRegistrySections = GetDelRegistrySections();

                return _delRegistrySections;
            }
        }

        private ICollection<DelRegistrySection> GetDelRegistrySections()
        {
            try
            {
                // Section data that comes back null is dropped before wrapping, so a name that
                // resolves to nothing is skipped rather than passed to DelRegistrySection. The
                // DelFiles, DelProperty and RenFiles readers do not drop it.
                var result = _directiveBase.Values?
                    .Select(name => InfFileSectionReader.GetInfSectionData(_infFileInfo, name))
                    .Where(sec => sec != null)
                    .ToList()
                    .Select(sec => new DelRegistrySection(sec))
                    .Where(file => file != null)
                    .ToList();

                result ??= new List<DelRegistrySection>(); // if list is null, return an empty list to prevent null exceptions
                return result;
            }
            catch (Exception exc)
            {
                Logger.Exception(exc, "Something went wrong while getting \"DelRegistry\" section.");
            }

            return new List<DelRegistrySection>(); // return an empty list if an exception is caught
        }
    }
}
