/*
 * Represents one line of a models section. The directive key is the device description, and the
 * values are, in order, the install section name, the hardware identifier and any compatible
 * identifiers. Each property computes its value from the directive on first read and caches it.
 * The install sections are built through DDInstallFactory from the shared file info, and only when
 * first requested.
 */
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Models.InfFileApiModels.Directives;
using Installer.Core.Models.InfFileApiModels.Sections.DDInstall;
using Installer.Core.Models.InfFileApiModels.Sections.DDInstall.Factory;
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.Factory;
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.IdentifierTypes;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;

namespace Installer.Core.Models.InfFileApiModels.Sections.Models;

public class ModelsEntry
{
    private readonly DirectiveBase _directive;
    private readonly InfFileInfoSet _infFileInfo;
    private readonly IdentifierFactory _identifierFactory = new IdentifierFactory();
    
    private string _deviceDescription = null!;
    private string _installSectionName = null!;
    private ICollection<IDdInstallSection> _ddInstallSections = new List<IDdInstallSection>();
    private IIdentifier _hardwareId = null!;
    private ICollection<string> _compatibleIds = new List<string>();

    public ModelsEntry(DirectiveBase directive, InfFileInfoSet infFileInfo)
    {
        _directive = directive;
        _infFileInfo = infFileInfo;
    }

    /// <summary>
    /// Caching relies on ??=, so a null result is not stored and is recomputed on every read.
    /// </summary>
    public string DeviceDescription => _deviceDescription ??= _directive.Key;

    public string InstallSectionName => _installSectionName ??= _directive.Values?.ElementAtOrDefault(0)!;

    public ICollection<IDdInstallSection> DdInstallSections
    {
        get
        {
            // An empty collection, whether never built or built empty, triggers another factory
            // call on the next read; a null or empty install section name skips the factory.
            if (_ddInstallSections.Count == 0 && !string.IsNullOrEmpty(InstallSectionName))
            {
                var ddInstallFactory = new DDInstallFactory(_infFileInfo);
                _ddInstallSections = ddInstallFactory.CreateAllDDInstallSections(InstallSectionName)
                                     ?? new List<IDdInstallSection>();
            }

            return _ddInstallSections ?? new List<IDdInstallSection>();
        }
    }

    /// <summary>
    /// A directive with fewer than two values passes an empty string to the factory.
    /// </summary>
    public IIdentifier HardwareId => _hardwareId ??= _identifierFactory.CreateIdentifier(_directive.Values?.ElementAtOrDefault(1) ?? string.Empty);
    
    /// <summary>
    /// Everything after the second value counts as a compatible id; an empty result is recomputed
    /// on every read.
    /// </summary>
    public ICollection<string> CompatibleIds => _compatibleIds.Count != 0 ? _compatibleIds
        : _compatibleIds = _directive?.Values?.Skip(2).ToList()
                           ?? new List<string>();

    public override string ToString()
    {
        var directiveKey = _directive.Key ?? string.Empty;
        var directiveValue = _directive.ValuesInString ?? string.Empty;

        // Without a key only the values are shown; otherwise the text reads "key = values".
        return string.IsNullOrEmpty(directiveKey)
            ? directiveValue
            : directiveKey + " = " + directiveValue;
    }
}
