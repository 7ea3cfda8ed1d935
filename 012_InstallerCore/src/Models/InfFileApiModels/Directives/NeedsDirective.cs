using System;
using System.Collections.Generic;

namespace Installer.Core.Models.InfFileApiModels.Directives
{
    public class NeedsDirective
    {
        private readonly DirectiveBase _directiveBase;
        private ICollection<string> _infSectionsNames = new List<string>();

        public NeedsDirective(DirectiveBase directiveBase)
        {
            _directiveBase = directiveBase;
        }

        public static Predicate<DirectiveBase> Condition =>
            dir =>
                !string.IsNullOrEmpty(dir.Key) &&
                dir.Key.Equals(Constants.NeedsDirectiveKey, StringComparison.Ordinal);

        /// <summary>
        /// The Needs directive lists INF install sections that must be installed.
        /// <br></br>
        /// For example, if it is necessary to add COM class-to-DLL mappings to the registry
        /// (by writing registry entries to HKEY_CLASSES_ROOT) during installation,
        /// there must be a section that contains AddReg directives that create
        /// the necessary class-to-DLL mappings. A Needs directive could specify that section,
        /// which is named [INSTALL_COM] in this case.
        /// <br></br>
        /// Specifying a section in a Needs or HardwareConfig directive
        /// is a more flexible way of achieving the same functionality that the run directive provides,
        /// which calls out a specific executable or command-line action.
        /// Always use Needs and HardwareConfig rather than
        /// using Run to specify INF sections, executables or command-line actions.
        /// <br></br>
        /// One benefit is that, as new actions for the Windows Setup Class installers arise,
        /// the Setup Class installers can be changed accordingly to handle those actions
        /// and they will still work without INFs that use Needs and HardwareConfig being modified.
        /// Executables, however, can't be modified like Setup Class installers,
        /// so Run directives can't handle unexpected issues.
        /// </summary>
        public ICollection<string> InfSectionsNames
        {
            get
            {
                if (_infSectionsNames == null || _infSectionsNames.Count == 0)
                    _infSectionsNames = _directiveBase.Values;

                return _infSectionsNames;
            }
        }
    }
}
