/*
 * Shared INF section names, the DefaultDestDir entry name and the number base sixteen used for
 * prefixed numbers, exposed as read-only properties.
 */
namespace Installer.Core.Models.InfFileApiModels.Sections;

public static class Constants
{
    public static int PrefixedNumberBase => 0x10;

    public static string VersionSectionName => "Version";
    public static string ManufacturerSectionName => "Manufacturer";
    public static string DestinationDirsSectionName => "DestinationDirs";
    public static string PackageInfoSectionName => "PackageInfo";

    public static string DefaultDestDirName => "DefaultDestDir";
}
