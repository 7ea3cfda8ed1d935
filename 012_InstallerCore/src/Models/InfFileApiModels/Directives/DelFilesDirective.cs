/*
 * Wraps a parsed directive whose key is the DelFiles key and turns each of its values, read as a
 * section name, into a DelFilesSection built from the INF data set. Callers test a directive with
 * Condition before building this object. The sections are built lazily on the first read of
 * DelFilesSections. Any error while reading or building them is logged and yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Files.DelFiles;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfFileApiModels.Directives
{
    public class DelFilesDirective
    {
        private readonly DirectiveBase _directiveBase;
        private readonly InfFileInfoSet _infFileInfo;
        private ICollection<DelFilesSection> _delFilesSections = new List<DelFilesSection>();

        public DelFilesDirective(DirectiveBase directiveBase, InfFileInfoSet infFileInfo)
        {
            _directiveBase = directiveBase;
            _infFileInfo = infFileInfo;
        }

        /// <summary>
        /// Matches only when the key is non-empty, equals the DelFiles key by case-sensitive
        /// ordinal comparison, and has at least one value. A null Values makes the count comparison
        /// null, which counts as false.
        /// </summary>
        public static Predicate<DirectiveBase> Condition =>
            dir =>
                !string.IsNullOrEmpty(dir.Key) &&
                (dir.Key?.Equals(Constants.DelFilesDirectiveKey, StringComparison.Ordinal) ?? false) &&
                dir.Values?.Count > 0;

        public ICollection<DelFilesSection> DelFilesSections
        {
            get
            {
                // An empty result is not treated as cached, so while no sections are found, every
                // access repeats the whole read.
                if (_delFilesSections == null || _delFilesSections.Count == 0)
                    _delFilesSections = GetFileListSections();

                return _delFilesSections;
            }
        }

        private ICollection<DelFilesSection> GetFileListSections()
        {
            try
            {
                // The first ToList runs every section read before any DelFilesSection is built.
                // One exception from any section discards them all through the catch below.
                var result = _directiveBase.Values?
                    .Select(name => InfFileSectionReader.GetInfSectionData(_infFileInfo, name))
                    .ToList()
                    .Select(sec => new DelFilesSection(sec))
                    .Where(file => file != null)
                    .ToList();

                result ??= new List<DelFilesSection>(); // if list is null, return an empty list to prevent null exceptions
                return result;
            }
            catch (Exception exc)
            {
                Logger.Exception(exc);
            }

            return new List<DelFilesSection>(); // return an empty list if an exception is caught
        }
    }
}
