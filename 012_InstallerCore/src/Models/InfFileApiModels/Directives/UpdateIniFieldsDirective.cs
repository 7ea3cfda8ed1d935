/*
 * Wraps one UpdateIniFields directive of an INF file and turns each section name in its values
 * into an UpdateIniFieldsSection built from data that InfFileSectionReader.GetInfSectionData reads
 * out of the same INF file. Condition picks the matching directives. The sections are built the
 * first time UpdateIniFieldsSections is read.
 */
using Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.UpdateIni;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfFileApiModels.Directives
{
    /// <summary>
    /// UpdateIniFields = update-inifields-section[,update-inifields-section]...
    /// </summary>
    public class UpdateIniFieldsDirective
    {
        private readonly DirectiveBase _directiveBase;
        private readonly InfFileInfoSet _infFileInfo;
        private ICollection<UpdateIniFieldsSection> _updateIniFieldsSections = new List<UpdateIniFieldsSection>();

        public UpdateIniFieldsDirective(DirectiveBase directiveBase, InfFileInfoSet infFileInfo)
        {
            _directiveBase = directiveBase;
            _infFileInfo = infFileInfo;
        }

        /// <summary>
        /// The key must match exactly, case included. A directive whose Values is null fails the
        /// test, because null &gt; 0 is false, and so does one with no values.
        /// </summary>
        public static Predicate<DirectiveBase> Condition =>
            dir =>
                !string.IsNullOrEmpty(dir.Key) &&
                dir.Key.Equals(Constants.UpdateIniFieldsDirectiveKey, StringComparison.Ordinal) &&
                dir.Values?.Count > 0;

        public ICollection<UpdateIniFieldsSection> UpdateIniFieldsSections
        {
            get
            {
                // An empty list counts as not loaded. A directive whose reading gave no sections
                // is read again on each get.
                if (_updateIniFieldsSections == null || _updateIniFieldsSections.Count == 0)
                    _updateIniFieldsSections = GetUpdateIniFieldsSections();

                return _updateIniFieldsSections;
            }
        }

        private ICollection<UpdateIniFieldsSection> GetUpdateIniFieldsSections()
        {
            try
            {
                // Null or empty names are skipped, so "a,,b" gives two sections. A null Values
                // list gives an empty list.
                return _directiveBase.Values?
                           .Where(name => !string.IsNullOrEmpty(name))
                           .Select(name => new UpdateIniFieldsSection(InfFileSectionReader.GetInfSectionData(_infFileInfo, name, false)))
                           .ToList()
                       ?? new List<UpdateIniFieldsSection>();
            }
            catch (Exception exc)
            {
                // If any section fails to read, the whole list is dropped. The exception is logged
                // and an empty list is returned.
                Logger.Exception(exc);
            }

            return new List<UpdateIniFieldsSection>();
        }
    }
}
