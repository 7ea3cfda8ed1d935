/*
 * Reads one DelFiles list line. The first value is the name of the file to delete and the fourth
 * is an optional numeric flag.
 */
using Installer.Core.Models.InfFileApiModels.Directives;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Files.DelFiles
{
    public class DelFilesListEntry
    {
        public DelFilesListEntry(DirectiveBase directiveBase)
        {
            _directiveBase = directiveBase;
        }

        private readonly DirectiveBase _directiveBase;
        private string? _destinationFileName;
        /// <summary>
        /// Missing values give an empty string, which is cached.
        /// </summary>
        public string DestinationFileName => _destinationFileName ??= _directiveBase.Values?.ElementAtOrDefault(0) ?? string.Empty;

        private int? _flag;
        public int? Flag
        {
            get
            {
                if (_flag == null)
                {
                    string? flag = _directiveBase.Values?.ElementAtOrDefault(3);
                    // An empty or missing flag returns null without caching, so the value is
                    // looked up again on the next read.
                    if (string.IsNullOrEmpty(flag))
                    {
                        _flag = null;
                        return _flag;
                    }
                    // Parsed with the base in Constants.PrefixedNumberBase. A flag that does not
                    // parse throws from the getter.
                    _flag = Convert.ToInt32(flag, Constants.PrefixedNumberBase);
                }
                return _flag;
            }
        }
    }
}
