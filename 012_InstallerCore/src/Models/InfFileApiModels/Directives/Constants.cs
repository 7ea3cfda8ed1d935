/*
 * Holds the key strings that directive classes compare against DirectiveBase.Key, plus entry names
 * used inside service install sections. Each property is expression-bodied and returns its literal
 * on every read. Callers choose how case is handled: AddReg uses ==, while CopyINF ignores case.
 */
namespace Installer.Core.Models.InfFileApiModels.Directives;

public static class Constants
{
    /// <summary>
    /// CopyFiles, DelFiles and RenFiles name file-list sections; CopyFilesDirective also accepts a
    /// single file name under this key.
    /// </summary>
    public static string CopyFilesDirectiveKey => "CopyFiles";

    public static string DelFilesDirectiveKey => "DelFiles";

    public static string RenFilesDirectiveKey => "RenFiles";

    public static string CopyINFDirectiveKey => "CopyINF";

    /// <summary>
    /// Registry directives; the values under AddReg and BitReg are section names, which
    /// AddRegDirective and BitRegDirective resolve.
    /// </summary>
    public static string AddRegDirectiveKey => "AddReg";

    public static string DelRegDirectiveKey => "DelReg";

    public static string BitRegDirectiveKey => "BitReg";

    public static string AddComponentDirectiveKey => "AddComponent";

    /// <summary>
    /// AddServiceDirective requires more than two values after this key.
    /// </summary>
    public static string AddServiceDirectiveKey => "AddService";

    public static string DelServiceDirectiveKey => "DelService";

    public static string AddPropertyDirectiveKey => "AddProperty";

    public static string DelPropertyDirectiveKey => "DelProperty";

    public static string UpdateIniFieldsDirectiveKey => "UpdateIniFields";

    public static string UpdateInisDirectiveKey => "UpdateInis";

    public static string IncludeDirectiveKey => "Include";

    /// <summary>
    /// Version-section entries; the CatalogFile keys differ only by platform suffix, so each one
    /// needs its own match.
    /// </summary>
    public static string DriverVerDirectiveKey => "DriverVer";

    public static string NeedsDirectiveKey => "Needs";

    public static string FeatureScoreDirectiveKey => "FeatureScore";

    public static string SignatureDirectiveKey => "Signature";

    public static string ClassDirectiveKey => "Class";

    public static string ClassGuidDirectiveKey => "ClassGuid";

    public static string ProviderDirectiveKey => "Provider";

    public static string ExtensionIdDirectiveKey => "ExtensionId";

    public static string LayoutFileDirectiveKey => "LayoutFile";

    public static string CatalogFileDirectiveKey => "CatalogFile";

    public static string CatalogFileNtDirectiveKey => "CatalogFileNt";

    public static string CatalogFileNtx86DirectiveKey => "CatalogFileNtx86";

    public static string CatalogFileNtia64DirectiveKey => "CatalogFileNtia64";

    public static string CatalogFileNtamd64DirectiveKey => "CatalogFileNtamd64";

    public static string CatalogFileNtarmDirectiveKey => "CatalogFileNtarm";

    public static string CatalogFileNtarm64DirectiveKey => "CatalogFileNtarm64";

    /// <summary>
    /// Entry names inside a service install section rather than directive keys, following the INF
    /// AddService install section layout.
    /// </summary>
    public static string DescriptionKey => "Description";

    public static string DisplayNameKey => "DisplayName";

    public static string ServiceTypeKey => "ServiceType";

    public static string StartTypeKey => "StartType";

    public static string ErrorControlKey => "ErrorControl";

    public static string ServiceBinaryKey => "ServiceBinary";

    public static string StartNameKey => "StartName";

    public static string LoadOrderGroupKey => "LoadOrderGroup";

    public static string DependenciesKey => "Dependencies";

    public static string SecurityKey => "Security";

    public static string LogConfigDirectiveKey => "LogConfig";

    public static string ProfileItemsDirectiveKey => "ProfileItems";

    public static string Ini2RegDirectiveKey => "Ini2Reg";

    public static string RegisterDllsDirectiveKey => "RegisterDlls";

    public static string UnregisterDllsDirectiveKey => "UnregisterDlls";

    public static string ExcludeIDDirectiveKey => "ExcludeID";

    public static string RebootDirectiveKey => "Reboot";

    /// <summary>
    /// This key's literal is Name. DeviceSetupClassDirectiveKey repeats the Class literal of
    /// ClassDirectiveKey, so a match on one also matches the other.
    /// </summary>
    public static string PackageInfoDriverTypeDirectiveKey => "Name";

    public static string DeviceSetupClassDirectiveKey => "Class";
}
