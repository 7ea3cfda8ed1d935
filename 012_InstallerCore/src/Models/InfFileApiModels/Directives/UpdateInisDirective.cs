/*
 * Wraps one UpdateInis directive of an INF file and builds an UpdateInisSection for each named
 * section, from data read out of the INF file. Condition selects the directives, and
 * UpdateInisSections loads the sections on first use.
 */
using Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.UpdateIni;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfFileApiModels.Directives
{
    /// <summary>
    /// UpdateInis = update-ini-section[,update-ini-section]...
    /// </summary>
    public class UpdateInisDirective
    {
        private readonly DirectiveBase _directiveBase;
        private readonly InfFileInfoSet _infFileInfo;
        private ICollection<UpdateInisSection> _updateInisSections = new List<UpdateInisSection>();

        public UpdateInisDirective(DirectiveBase directiveBase, InfFileInfoSet infFileInfo)
        {
            _directiveBase = directiveBase;
            _infFileInfo = infFileInfo;
        }

        /// <summary>
        /// The key is compared ordinally, so a case difference fails. At least one value is needed,
        /// and a null Values list also fails.
        /// </summary>
        public static Predicate<DirectiveBase> Condition =>
            dir =>
                !string.IsNullOrEmpty(dir.Key) &&
                dir.Key.Equals(Constants.UpdateInisDirectiveKey, StringComparison.Ordinal) &&
                dir.Values?.Count > 0;

        public ICollection<UpdateInisSection> UpdateInisSections
        {
            get
            {
                // An empty result is not kept. A directive that yields no sections is parsed again
                // on each read.
                if (_updateInisSections == null || _updateInisSections.Count == 0)
                    _updateInisSections = GetUpdateInisSections();

                return _updateInisSections;
            }
        }

        private ICollection<UpdateInisSection> GetUpdateInisSections()
        {
            try
            {
                // Blank names are dropped before the section reader is called. Values of null
                // yields an empty list, not null.
                return _directiveBase.Values?
                           .Where(name => !string.IsNullOrEmpty(name))
                           .Select(name => new UpdateInisSection(InfFileSectionReader.GetInfSectionData(_infFileInfo, name, false)))
                           .ToList()
                       ?? new List<UpdateInisSection>();
            }
            catch (Exception exc)
            {
                // One failing section discards all of them. The error is logged and an empty list
                // is returned.
                Logger.Exception(exc);
            }

            return new List<UpdateInisSection>();
        }
    }
}
