using System;
using System.Globalization;
using System.Linq;

namespace Installer.Core.Models.InfFileApiModels.Directives
{
    /// <summary>
    /// The DriverVer directive supplies the driver version and date info.
    /// </summary>
    public class DriverVerDirective
    {
        private readonly DirectiveBase _directiveBase;
        private DateOnly _versionDate;
        private Version? _versionNumber;

        public DriverVerDirective(DirectiveBase directiveBase)
        {
            _directiveBase = directiveBase;
        }

        /// <summary>
        /// Driver date. This date must be specified in the value portion.
        /// If no date information is provided, the driver receives
        /// a META driver rank and can be chosen for installation
        /// even when a device driver is available with a newer date.
        /// </summary>
        public DateOnly VersionDate
        {
            get
            {
                if (_versionDate == default &&
                    DateOnly.TryParse(
                        s: _directiveBase.Values.ElementAtOrDefault(0),
                        provider: CultureInfo.InvariantCulture,
                        result: out DateOnly versionDate))
                {
                    _versionDate = versionDate;
                }

                return _versionDate;
            }
        }

        /// <summary>
        /// Driver version.
        /// If the version is omitted or invalid, 0 is used as the version number.
        /// </summary>
        public Version VersionNumber =>
            _versionNumber ??= Version.TryParse(_directiveBase.Values.ElementAtOrDefault(1), out Version? version)
                ? version
                : new Version(0, 0);
    }
}
