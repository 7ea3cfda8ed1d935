/*
 * Exposes the directives of an INF version section as named properties, each found by key and
 * returned as that directive's ValuesInString text. The static Condition predicate lets a parsed
 * section be recognised as the version section because it holds both the signature and
 * driver-version keys. Values are looked up on first read and cached in backing fields. DriverVer
 * is wrapped in a DriverVerDirective instead of returned as text.
 */
using System;
using System.Linq;
using Installer.Core.Models.InfFileApiModels.Directives;

namespace Installer.Core.Models.InfFileApiModels.Sections.Version;

public class VersionSection
{
    /// <summary>
    /// Read once from Constants.VersionSectionName when the type is initialised.
    /// </summary>
    public static readonly string VersionSectionName = Constants.VersionSectionName;
    private readonly SectionBase _sectionBase;
    private string _signature = null!;
    private string _class = null!;
    private string _classGuid = null!;
    private string _provider = null!;
    private DriverVerDirective _driverVer = null!;
    private string _extensionId = null!;
    private string _layoutFile = null!;
    private string _catalogFile = null!;
    private string _catalogFileNt = null!;
    private string _catalogFileNtx86 = null!;
    private string _catalogFileNtia64 = null!;
    private string _catalogFileNtamd64 = null!;
    private string _catalogFileNtarm = null!;
    private string _catalogFileNtarm64 = null!;
    
    public VersionSection(SectionBase sectionBase)
    {
        _sectionBase = sectionBase;
    }
    
    
    #region helpers
    
    /// <summary>
    /// True only when the section has directives and, ignoring case, a key equal to each of the two
    /// required keys; a null directive list compares as null, which is not true, so the predicate
    /// gives false.
    /// </summary>
    public static Predicate<SectionBase> Condition => sec =>
        sec.Directives?.Any(dir => dir.Key.Equals(Directives.Constants.SignatureDirectiveKey, StringComparison.OrdinalIgnoreCase)) == true
        && sec.Directives?.Any(dir => dir.Key.Equals(Directives.Constants.DriverVerDirectiveKey, StringComparison.OrdinalIgnoreCase)) == true;
    
    #endregion
    
    
    #region properties

    /// <summary>
    /// The first matching directive wins when a key repeats. A missing key gives null, and because
    /// ??= does not store null, the search runs again on every read.
    /// </summary>
    public string Signature => _signature ??= _sectionBase.Directives
        .FirstOrDefault(k => k.Key.Equals(Directives.Constants.SignatureDirectiveKey, StringComparison.OrdinalIgnoreCase))
        ?.ValuesInString;

    public string Class => _class ??= _sectionBase.Directives
        .FirstOrDefault(k => k.Key.Equals(Directives.Constants.ClassDirectiveKey, StringComparison.OrdinalIgnoreCase))
        ?.ValuesInString;

    public string ClassGuid => _classGuid ??= _sectionBase.Directives
        .FirstOrDefault(k => k.Key.Equals(Directives.Constants.ClassGuidDirectiveKey, StringComparison.OrdinalIgnoreCase))
        ?.ValuesInString;

    public string Provider => _provider ??= _sectionBase.Directives
        .FirstOrDefault(k => k.Key.Equals(Directives.Constants.ProviderDirectiveKey, StringComparison.OrdinalIgnoreCase))
        ?.ValuesInString;

    public DriverVerDirective DriverVer
    {
        get
        {
            if (_driverVer != null) return _driverVer ;
            // Unlike the other lookups, this one compares keys with case-sensitive equality, so a
            // key differing only in case is not found here even though Condition accepts it.
            var directive = _sectionBase.Directives?
                .FirstOrDefault(dir => dir.Key == Directives.Constants.DriverVerDirectiveKey);

            // With no matching directive the field stays null and null is returned, so the search
            // repeats on the next read.
            if (directive == null) return _driverVer!;
            _driverVer = new DriverVerDirective(directive);

            return _driverVer!;
        }
    }

    public string ExtensionId => _extensionId ??= _sectionBase.Directives
        .FirstOrDefault(k => k.Key.Equals(Directives.Constants.ExtensionIdDirectiveKey, StringComparison.OrdinalIgnoreCase))
        ?.ValuesInString;

    public string LayoutFile => _layoutFile ??= _sectionBase.Directives
        .FirstOrDefault(k => k.Key.Equals(Directives.Constants.LayoutFileDirectiveKey, StringComparison.OrdinalIgnoreCase))
        ?.ValuesInString;

    /// <summary>
    /// The catalog file properties differ only in the key they look up; each is null when its key
    /// is absent.
    /// </summary>
    public string CatalogFile => _catalogFile ??= _sectionBase.Directives
        .FirstOrDefault(k => k.Key.Equals(Directives.Constants.CatalogFileDirectiveKey, StringComparison.OrdinalIgnoreCase))
        ?.ValuesInString;

    public string CatalogFileNt => _catalogFileNt ??= _sectionBase.Directives
        .FirstOrDefault(k => k.Key.Equals(Directives.Constants.CatalogFileNtDirectiveKey, StringComparison.OrdinalIgnoreCase))
        ?.ValuesInString;

    public string CatalogFileNtx86 => _catalogFileNtx86 ??= _sectionBase.Directives
        .FirstOrDefault(k => k.Key.Equals(Directives.Constants.CatalogFileNtx86DirectiveKey, StringComparison.OrdinalIgnoreCase))
        ?.ValuesInString;

    public string CatalogFileNtia64 => _catalogFileNtia64 ??= _sectionBase.Directives
        .FirstOrDefault(k => k.Key.Equals(Directives.Constants.CatalogFileNtia64DirectiveKey, StringComparison.OrdinalIgnoreCase))
        ?.ValuesInString;

    public string CatalogFileNtamd64 => _catalogFileNtamd64 ??= _sectionBase.Directives
        .FirstOrDefault(k => k.Key.Equals(Directives.Constants.CatalogFileNtamd64DirectiveKey, StringComparison.OrdinalIgnoreCase))
        ?.ValuesInString;

    public string CatalogFileNtarm => _catalogFileNtarm ??= _sectionBase.Directives
        .FirstOrDefault(k => k.Key.Equals(Directives.Constants.CatalogFileNtarmDirectiveKey, StringComparison.OrdinalIgnoreCase))
        ?.ValuesInString;

    public string CatalogFileNtarm64 => _catalogFileNtarm64 ??= _sectionBase.Directives
        .FirstOrDefault(k => k.Key.Equals(Directives.Constants.CatalogFileNtarm64DirectiveKey, StringComparison.OrdinalIgnoreCase))
        ?.ValuesInString;
    
    #endregion
}
