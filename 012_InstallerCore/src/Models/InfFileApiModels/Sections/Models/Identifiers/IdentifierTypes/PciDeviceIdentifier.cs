/*
 * Splits a PCI hardware identifier such as "PCI\VEN_1AB2&DEV_3C4D&SUBSYS_5E6F7A8B&REV_02" into its
 * ampersand-separated parts once, in the constructor. Each property then picks the first part that
 * contains its prefix and strips that prefix. For the subsystem and class-code parts it also cuts
 * a fixed slice. A missing part gives an empty string rather than null, and the untouched input is
 * kept for ToString.
 */
using System;
using System.Linq;
using Installer.Core.Models.Enums;

namespace Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.IdentifierTypes;

public class PciDeviceIdentifier : IIdentifier
{
    #region internal definitions

    /// <summary>
    /// Each tuple is a (start index, length) pair for Substring on the text left after a prefix is
    /// removed; SUBSYS_5E6F7A8B yields 5E6F at (0, 4) and 7A8B at (4, 4).
    /// </summary>
    private static readonly (int, int) DeviceVendorSubSystemScope = (0, 4);
    private static readonly (int, int) SigDeviceVendorSubSystemScope = (4, 4);
    /// <summary>
    /// These slices split CC_030200 into class 03, subclass 02 and interface 00.
    /// </summary>
    private static readonly (int, int) ConfigurationSpaceClassScope = (0, 2);
    private static readonly (int, int) ConfigurationSpaceSubClassScope = (2, 2);
    private static readonly (int, int) ConfigurationSpaceInterfaceScope = (4, 2);
    private const string VendorPrefix = "VEN_";
    private const string DeviceIdPrefix = "DEV_";
    private const string SubSystemPrefix = "SUBSYS_";
    private const string RevisionCodePrefix = "REV_";
    private const string ConfigurationSpacePrefix = "CC_";

    #endregion

    #region fields

    private readonly string _identifier;
    private readonly string _specificIdentifier;
    private readonly string[] _splitIdentifier;

    #endregion

    #region ctor

    public PciDeviceIdentifier(string identifier)
    {
        _identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
        // Removes the "PCI\" enumerator text wherever it occurs, ignoring case, so only the
        // ampersand-separated parts remain for splitting.
        _specificIdentifier = _identifier.Replace(Enumerator + "\\", string.Empty, StringComparison.OrdinalIgnoreCase);
        // Empty entries are dropped, so doubled or trailing ampersands add no parts; an input with
        // no ampersand becomes a single part.
        _splitIdentifier = _specificIdentifier.Split("&", StringSplitOptions.RemoveEmptyEntries);
    }

    #endregion

    #region properties

    public string Enumerator => IdentifierType.PCI.ToString();
    
    /// <summary>
    /// Contains matches the prefix anywhere inside a part, and Replace removes every occurrence of
    /// it from the chosen part.
    /// </summary>
    public string SigDeviceVendorId => _splitIdentifier
            .FirstOrDefault(id => id.Contains(VendorPrefix, StringComparison.OrdinalIgnoreCase))
            ?.Replace(VendorPrefix, string.Empty, StringComparison.OrdinalIgnoreCase)
        ?? string.Empty;

    public string DeviceVendorId => _splitIdentifier
            .FirstOrDefault(id => id.Contains(DeviceIdPrefix, StringComparison.OrdinalIgnoreCase))
            ?.Replace(DeviceIdPrefix, string.Empty, StringComparison.OrdinalIgnoreCase)
        ?? string.Empty;

    /// <summary>
    /// Substring here requires at least four characters to remain after SUBSYS_ is removed.
    /// </summary>
    public string DeviceVendorSubSystemId => _splitIdentifier
            .FirstOrDefault(id => id.Contains(SubSystemPrefix, StringComparison.OrdinalIgnoreCase))?
            .Replace(SubSystemPrefix, string.Empty, StringComparison.OrdinalIgnoreCase)
            .Substring(DeviceVendorSubSystemScope.Item1, DeviceVendorSubSystemScope.Item2)
        ?? string.Empty;

    /// <summary>
    /// Reading the second group of four requires eight characters after SUBSYS_.
    /// </summary>
    public string SigDeviceVendorSubSystemId => _splitIdentifier
            .FirstOrDefault(id => id.Contains(SubSystemPrefix, StringComparison.OrdinalIgnoreCase))?
            .Replace(SubSystemPrefix, string.Empty, StringComparison.OrdinalIgnoreCase)
            .Substring(SigDeviceVendorSubSystemScope.Item1, SigDeviceVendorSubSystemScope.Item2)
        ?? string.Empty;

    public string RevisionNumber => _splitIdentifier
            .FirstOrDefault(id => id.Contains(RevisionCodePrefix, StringComparison.OrdinalIgnoreCase))?
            .Replace(RevisionCodePrefix, string.Empty, StringComparison.OrdinalIgnoreCase)
        ?? string.Empty;

    /// <summary>
    /// The class slice requires two characters after CC_, and the subclass slice requires four.
    /// </summary>
    public string ConfigurationSpaceClassCode => _splitIdentifier
            .FirstOrDefault(id => id.Contains(ConfigurationSpacePrefix, StringComparison.OrdinalIgnoreCase))?
            .Replace(ConfigurationSpacePrefix, string.Empty, StringComparison.OrdinalIgnoreCase)
            .Substring(ConfigurationSpaceClassScope.Item1, ConfigurationSpaceClassScope.Item2)
        ?? string.Empty;

    public string ConfigurationSpaceSubClassCode => _splitIdentifier
            .FirstOrDefault(id => id.Contains(ConfigurationSpacePrefix, StringComparison.OrdinalIgnoreCase))?
            .Replace(ConfigurationSpacePrefix, string.Empty, StringComparison.OrdinalIgnoreCase)
            .Substring(ConfigurationSpaceSubClassScope.Item1, ConfigurationSpaceSubClassScope.Item2)
        ?? string.Empty;

    /// <summary>
    /// The length check lets a short class code such as CC_0302 give an empty interface code
    /// instead of reading past its end. A missing CC_ part fails the pattern match and also gives
    /// an empty string.
    /// </summary>
    public string ConfigurationSpaceInterfaceCode => _splitIdentifier
            .FirstOrDefault(id => id.Contains(ConfigurationSpacePrefix, StringComparison.OrdinalIgnoreCase))?
            .Replace(ConfigurationSpacePrefix, string.Empty, StringComparison.OrdinalIgnoreCase) is string code
        && code.Length >= ConfigurationSpaceInterfaceScope.Item1 + ConfigurationSpaceInterfaceScope.Item2
            ? code.Substring(ConfigurationSpaceInterfaceScope.Item1, ConfigurationSpaceInterfaceScope.Item2)
            : string.Empty;

    #endregion
    
    public override string ToString() => _identifier;
}
