/*
 * Wraps one directive of a rename-files section and reads its positional values: the first as the
 * new destination file name and the second as the old source file name. Each is read on first
 * access and cached, and a missing value or a null value list gives an empty string.
 */
using Installer.Core.Models.InfFileApiModels.Directives;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Files.RenFiles
{
    public class RenFileListEntry
    {
        #region Override constructors.

        private readonly DirectiveBase _directiveBase;
        public RenFileListEntry(DirectiveBase directiveBase)
        {
            _directiveBase = directiveBase;
        }

        #endregion

        #region Properties

        private string? _newDestFileName;
        public string NewDestFileName
        {
            get
            {
                return _newDestFileName ??= _directiveBase.Values?.ElementAtOrDefault(0) ?? string.Empty;
            }
        }

        private string? _oldSourceFileName;
        public string OldSourceFileName
        {
            get
            {
                return _oldSourceFileName ??= _directiveBase.Values?.ElementAtOrDefault(1) ?? string.Empty;
            }
        }

        #endregion
    }
}
