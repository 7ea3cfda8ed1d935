using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Directives
{
    public class IncludeDirective
    {
        private readonly DirectiveBase _directiveBase;
        private ICollection<string> _fileNames = new List<string>();

        public IncludeDirective(DirectiveBase directiveBase)
        {
            _directiveBase = directiveBase;
        }

        public static Predicate<DirectiveBase> Condition =>
            dir =>
                dir.Key.Equals(Constants.IncludeDirectiveKey, StringComparison.Ordinal) &&
                dir.Values?.All(val => Path.GetExtension(val).Equals(Installer.Core.Constants.InfFileExtension, StringComparison.OrdinalIgnoreCase)) == true &&
                dir.Values?.Count > 0;

        /// <summary>
        /// List of INF files which content must be added to currently reading INF file.
        /// <br></br>
        /// Includes are processed before any other directive.
        /// If multiple files are specified, they are processed in the order specified.
        /// Included INF files can themselves specify include, needs, and replace directives.
        /// Nested include directives are processed in the order specified,
        /// before any directives, including subsequent needs and replace directives,
        /// in the current file are processed.
        /// <br></br>
        /// If a control INF file references a corresponding platform dependent .inf file,
        /// all system-supplied INF files and INF files supplied by OEM's should provide
        /// an include directive that references the top-level shell INF file.
        /// <br></br>
        /// The order in which directives appear in an INF file determines
        /// in part the order in which registry entries appear in the registry.
        /// The DDInstall section and all its extended sections are processed
        /// before DefaultInstall and its extended sections are processed.
        /// All LogConfig sections for which there are matching hardware items are processed
        /// before processing moves to the LogConfigOverride sections, if supplied.
        /// All preferred LogConfig Sections (those with the .1 extension) are processed before
        /// all other LogConfig sections (those with the .n extension), beginning at .2).
        /// <br></br>
        /// Within a section, the order in which directives appear is important.
        /// For example, if one directive copies a file and a subsequent directive deletes
        /// the same file in the same section, the operations occur in the order specified.
        /// However, keys in the Version section are read in the order in which
        /// the .NET Framework reads them. Also, keys that appear under a manufacturer name are
        /// read in the order in which the .NET Framework reads them.
        /// </summary>
        public ICollection<string> FileNames
        {
            get
            {
                if (_fileNames == null || _fileNames.Count == 0)
                    _fileNames = _directiveBase.Values;

                return _fileNames;
            }
        }
    }
}
