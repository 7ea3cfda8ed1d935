/*
 * Holds fixed registry locations and value names used by installer-related code, plus a bundle
 * upgrade code; every member is a static readonly string set once at type initialization.
 */
namespace DSAClientCommon.Config
{
    public static class InstallerConfig
    {
        public static readonly string BundleUpgradeCode = "{E220B4DB-8AE5-49E2-90EA-BF47D7E813D0}";
        public static readonly string BundleUpgradeCodeKey = "BundleUpgradeCode";
        public static readonly string UninstallRegistryLocation = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public static readonly string DsaSettingsRegistryLocation = @"SOFTWARE\Intel\Driver and Support Assistant\Settings";
        /// <summary>
        /// These are value names read under DsaSettingsRegistryLocation, not full registry paths.
        /// </summary>
        public static readonly string ResultsRefreshCountRegistryKey = "ResultsRefreshCount";
        public static readonly string ResultsRefreshTicksRegistryKey = "ResultsRefreshTicks";
    }
}
