/*
 * Wraps a parsed directive whose key is the RenFiles key and turns each of its values, read as a
 * section name, into a RenFilesSection built from the INF data set. Condition is used to select
 * matching directives. RenFilesSections reads the sections lazily on first access. Any failure
 * during reading or construction is logged and gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Files.RenFiles;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfFileApiModels.Directives
{
    public class RenFilesDirective
    {
        private readonly DirectiveBase _directiveBase;
        private readonly InfFileInfoSet _infFileInfo;
        private ICollection<RenFilesSection> _renFilesSections = new List<RenFilesSection>();

        public RenFilesDirective(DirectiveBase directiveBase, InfFileInfoSet infFileInfo)
        {
            _directiveBase = directiveBase;
            _infFileInfo = infFileInfo;
        }

        /// <summary>
        /// Requires a non-empty key equal to the RenFiles key by ordinal, case-sensitive
        /// comparison, plus at least one value. A null Values makes the comparison false.
        /// </summary>
        public static Predicate<DirectiveBase> Condition =>
            dir =>
                !string.IsNullOrEmpty(dir.Key) &&
                dir.Key.Equals(Constants.RenFilesDirectiveKey, StringComparison.Ordinal) &&
                dir.Values?.Count > 0;

        public ICollection<RenFilesSection> RenFilesSections
        {
            get
            {
                // A null or empty cache triggers a new read, so a directive with no resolvable
                // sections repeats the read each time it is accessed.
                if (_renFilesSections == null || _renFilesSections.Count == 0)
                    _renFilesSections = GetRenFilesSections();

                return _renFilesSections;
            }
        }

        private ICollection<RenFilesSection> GetRenFilesSections()
        {
            try
            {
                // All section reads finish at the first ToList before any RenFilesSection is
                // created. A null Values leaves result null, which is replaced with an empty list
                // below.
                var result = _directiveBase.Values?
                    .Select(name => InfFileSectionReader.GetInfSectionData(_infFileInfo, name))
                    .ToList()
                    .Select(sec => new RenFilesSection(sec))
                    .Where(file => file != null)
                    .ToList();

                result ??= new List<RenFilesSection>(); // if list is null, return an empty list to prevent null exceptions
                return result;
            }
            catch (Exception exc)
            {
                // One failing section discards the whole list, because the exception skips the
                // return inside the try.
                Logger.Exception(exc);
            }

            return new List<RenFilesSection>(); // return an empty list if an exception is caught
        }
    }
}
