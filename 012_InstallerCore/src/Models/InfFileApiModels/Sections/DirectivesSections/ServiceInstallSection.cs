/*
 * Exposes one service-install section of a parsed INF file as typed values. Each scalar property
 * finds the first directive in the wrapped SectionBase whose key matches a constant ordinally and
 * returns its ValuesInString. AddReg, DelReg and BitReg lines are wrapped into directive objects
 * that also receive the shared InfFileInfoSet. Every property reads lazily on first access and
 * caches the result in its backing field, but a null scalar or an empty collection does not count
 * as cached, so it is looked up again on later accesses. The three collection builders log any
 * exception and fall back to an empty list rather than throwing.
 */
using Installer.Core.Models.InfFileApiModels.Directives;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections;

using Constants = Installer.Core.Models.InfFileApiModels.Directives.Constants;

/// <summary>
///    Install-Section associated directives can be found at :
/// <link>
///   https://docs.microsoft.com/en-us/windows-hardware/drivers/install/inf-addservice-directive
/// </link>
///
/// <link>
///   https://docs.microsoft.com/en-us/windows-hardware/drivers/install/inf-addreg-directive. -- AddReg
///   https://docs.microsoft.com/en-us/windows-hardware/drivers/install/inf-delreg-directive -- DelReg
///   https://docs.microsoft.com/en-us/windows-hardware/drivers/install/inf-bitreg-directive -- BitReg
/// </link>
/// </summary>
public class ServiceInstallSection
{
    private readonly SectionBase _sectionBase;
    /// <summary>
    /// Optional file-level context passed unchanged into each AddReg, DelReg and BitReg directive
    /// built here; it may be null.
    /// </summary>
    private readonly InfFileInfoSet? _infFileInfo;

    #region Directives

    /// <summary>
    /// Backing caches for the scalar properties below; null means the value has not been found yet,
    /// so the lookup runs again on the next read.
    /// </summary>
    private string? _displayName;
    private string? _description;
    private string? _serviceType;
    private string? _startType;
    private string? _errorControl;
    private string? _serviceBinary;
    private string? _startName;

    private string? _loadOrderGroupName;

    #endregion Directives

    /// <summary>
    /// These start empty rather than null, and the getters treat an empty list as unloaded, so the
    /// first read fills them.
    /// </summary>
    private ICollection<AddRegDirective> _addRegDirectives = new List<AddRegDirective>();
    private ICollection<DelRegDirective> _delRegDirectives = new List<DelRegDirective>();
    private ICollection<BitRegDirective> _bitRegDirectives = new List<BitRegDirective>();

    private ICollection<string> _dependencies = new List<string>();
    private ICollection<string> _securityDescriptionStrings = new List<string>();

    /// <summary>
    /// Only stores references; no directive is read until a property is first accessed.
    /// </summary>
    public ServiceInstallSection(SectionBase sectionBase, InfFileInfoSet? infFileInfo)
    {
        _sectionBase = sectionBase;
        _infFileInfo = infFileInfo;
    }

    /// <summary>
    /// Key matching is ordinal and therefore case-sensitive, only the first matching directive is
    /// used when several exist, and a directive with a null key is skipped through the ?? false.
    /// </summary>
    public string? DisplayName =>
        _displayName ??= _sectionBase.Directives.Where(dir => dir.Key?.Equals(Constants.DisplayNameKey, StringComparison.Ordinal) ?? false).FirstOrDefault()?.ValuesInString;

    public string? Description =>
        _description ??= _sectionBase.Directives.Where(dir => dir.Key?.Equals(Constants.DescriptionKey, StringComparison.Ordinal) ?? false).FirstOrDefault()?.ValuesInString;

    public string? ServiceType =>
        _serviceType ??= _sectionBase.Directives.Where(dir => dir.Key?.Equals(Constants.ServiceTypeKey, StringComparison.Ordinal) ?? false).FirstOrDefault()?.ValuesInString;

    public string? StartType =>
        _startType ??= _sectionBase.Directives.Where(dir => dir.Key?.Equals(Constants.StartTypeKey, StringComparison.Ordinal) ?? false).FirstOrDefault()?.ValuesInString;

    public string? ErrorControl =>
        _errorControl ??= _sectionBase.Directives.Where(dir => dir.Key?.Equals(Constants.ErrorControlKey, StringComparison.Ordinal) ?? false)
            .FirstOrDefault()?.ValuesInString;

    public string? ServiceBinary =>
        _serviceBinary ??= _sectionBase.Directives.Where(dir => dir.Key?.Equals(Constants.ServiceBinaryKey, StringComparison.Ordinal) ?? false)
            .FirstOrDefault()?.ValuesInString;

    public string? StartName =>
        _startName ??= _sectionBase.Directives.Where(dir => dir.Key?.Equals(Constants.StartNameKey, StringComparison.Ordinal) ?? false)
            .FirstOrDefault()?.ValuesInString;

    public ICollection<AddRegDirective> AddRegDirectives
    {
        get
        {
            // Because an empty list also triggers a rebuild, a section with no AddReg lines
            // re-scans its directives on every access; the same holds for DelReg and BitReg below.
            if (_addRegDirectives == null || _addRegDirectives.Count == 0)
            {
                _addRegDirectives = GetAddRegDirectives();
            }

            return _addRegDirectives;
        }
    }

    public ICollection<DelRegDirective> DelRegDirectives
    {
        get
        {
            if (_delRegDirectives == null || _delRegDirectives.Count == 0)
            {
                _delRegDirectives = GetDelRegDirectives();
            }

            return _delRegDirectives;
        }
    }

    public ICollection<BitRegDirective> BitRegDirectives
    {
        get
        {
            if (_bitRegDirectives == null || _bitRegDirectives.Count == 0)
            {
                _bitRegDirectives = GetBitRegDirectives();
            }

            return _bitRegDirectives;
        }
    }

    /// <summary>
    /// Unlike the properties above, this also tolerates a null Directives collection or null
    /// directive entries, yielding null in those cases.
    /// </summary>
    public string? LoadOrderGroup =>
        _loadOrderGroupName ??= _sectionBase.Directives?.FirstOrDefault(dir => dir?.Key.Equals(Constants.LoadOrderGroupKey, StringComparison.Ordinal) ?? false)
            ?.ValuesInString;

    public ICollection<string> Dependencies
    {
        get
        {
            if (_dependencies == null || _dependencies.Count == 0)
            {
                // Takes the split Values list of the first dependencies directive, so each listed
                // dependency is its own element; with no such directive an empty list is stored,
                // which gets rebuilt on the next read.
                _dependencies = _sectionBase.Directives?.FirstOrDefault(dir => dir?.Key.Equals(Constants.DependenciesKey, StringComparison.Ordinal) ?? false)
                                    ?.Values ??
                                new List<string>();
            }

            return _dependencies;
        }
    }

    public ICollection<string> SecurityDescriptionStrings
    {
        get
        {
            if (_securityDescriptionStrings == null || _securityDescriptionStrings.Count == 0)
            {
                // Collects every security directive, not just the first, keeping each one's joined
                // value text; null or empty values are dropped, so two security lines that both
                // carry values give a list of two strings.
                _securityDescriptionStrings = _sectionBase.Directives?.Where(dir => dir?.Key.Equals(Constants.SecurityKey, StringComparison.Ordinal) ?? false)
                    .Where(dir => dir != null).Select(dir => dir.ValuesInString ?? string.Empty).Where(str => !string.IsNullOrEmpty(str)).ToList() ??
                                              new List<string>();
            }

            return _securityDescriptionStrings;
        }
    }

    /// <summary>
    /// GetAddRegDirectives: Get all the directives that are used to add registry keys to the system.
    /// </summary>
#pragma warning disable CA1024
    private ICollection<AddRegDirective> GetAddRegDirectives()
#pragma warning restore CA1024
    {
        try
        {
            // Each directive whose key equals the AddReg key becomes one AddRegDirective sharing
            // _infFileInfo; any exception raised while filtering or constructing is logged below
            // and an empty list is returned, discarding any partial results.
            var directives = _sectionBase?.Directives?.Where(dir => dir.Key.Equals(Constants.AddRegDirectiveKey, StringComparison.Ordinal))
                .ToList();

            return directives?.Select(dir => new AddRegDirective(dir, _infFileInfo)).Where(file => file != null)
                .ToList() ?? new List<AddRegDirective>();
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while getting \"AddReg\" directives.");
        }

        // Reached only after an exception has been logged.
        return new List<AddRegDirective>();
    }

    /// <summary>
    /// GetDelRegDirectives: Get all the directives that are used to delete registry keys from the system.
    /// </summary>
#pragma warning disable CA1024
    private ICollection<DelRegDirective> GetDelRegDirectives()
#pragma warning restore CA1024
    {
        try
        {
            // Same flow as GetAddRegDirectives, except that null directive entries are passed over
            // by the null-conditional instead of reaching Equals.
            var directives = _sectionBase.Directives?.Where(dir => dir?.Key.Equals(Constants.DelRegDirectiveKey, StringComparison.Ordinal) ?? false)
                .ToList();

            return directives?.Select(sec => new DelRegDirective(sec, _infFileInfo)).Where(file => file != null)
                .ToList() ?? new List<DelRegDirective>();
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while getting \"DelReg\" directives.");
        }

        return new List<DelRegDirective>();
    }

    /// <summary>
    /// GetBitRegDirectives: Get all the directives that are used perform binary manipulation in order to add, delete, or change values in the target machine's registry.
    /// </summary>
#pragma warning disable CA1024
    private ICollection<BitRegDirective> GetBitRegDirectives()
#pragma warning restore CA1024
    {
        try
        {
            // Filters by the BitReg key and wraps each match in a BitRegDirective; any failure is
            // logged and yields an empty list.
            var directives = _sectionBase.Directives?.Where(dir => dir?.Key.Equals(Constants.BitRegDirectiveKey, StringComparison.Ordinal) ?? false)
                .ToList();

            return directives?.Select(sec => new BitRegDirective(sec, _infFileInfo)).Where(file => file != null)
                .ToList() ?? new List<BitRegDirective>();
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while getting \"BitReg\" directives.");
        }

        return new List<BitRegDirective>();
    }
}
