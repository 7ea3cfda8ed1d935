/*
 * Enumerates installed programs from two uninstall registry locations under HKEY_LOCAL_MACHINE,
 * named by Constants.UninstallAppRegKey and Constants.Win64UninstallAppRegKey, and builds an
 * InstalledAppInfo from each subkey. CollectInstalledApps concatenates both lists. The two Find
 * methods rescan the registry on every call and filter by display name or upgrade code, ignoring
 * case. Every public method logs failures and returns an empty list instead of throwing.
 */
using Installer.Core.Models;
using Installer.Core.Utilities.Logging;
using Microsoft.Win32;

namespace Installer.Core.Services.Collectors.AppsCollector.InstalledAppsCollector;

public class InstalledAppsCollector : IInstalledAppsCollector
{
    public IEnumerable<InstalledAppInfo?> CollectInstalledApps()
    {
        try
        {
            var regularInstalledApps = EnumerateInstalledApps(Constants.UninstallAppRegKey);
            var win64InstalledApps = EnumerateInstalledApps(Constants.Win64UninstallAppRegKey);

            // ToList forces the lazy iterators to run here, inside the try, so registry errors are
            // caught and logged rather than surfacing later in the caller's loop.
            return regularInstalledApps.Concat(win64InstalledApps).ToList();
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while getting all installed apps.");
        }

        return new List<InstalledAppInfo>();
    }

    public ICollection<InstalledAppInfo?> FindAppByDisplayName(string displayName)
    {
        try
        {
            if (string.IsNullOrEmpty(displayName))
            {
                Logger.Error($"Cannot find application by display name. Display name is NULL or empty");
                return new List<InstalledAppInfo>();
            }

            var result = new List<InstalledAppInfo?>();

            foreach (var installedApp in CollectInstalledApps())
            {
                // The null-conditional chain plus "== true" skips null entries and apps with no
                // name.
                if (installedApp?.Name?.Equals(displayName, StringComparison.OrdinalIgnoreCase) == true)
                {
                    result.Add(installedApp);
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while finding application by display name");
        }

        return new List<InstalledAppInfo>();
    }

    public ICollection<InstalledAppInfo?> FindAppByUpgradeCode(string upgradeCode)
    {
        try
        {
            if (string.IsNullOrEmpty(upgradeCode))
            {
                Logger.Error($"Cannot find application by upgrade code. Upgrade code is NULL or empty");
                return new List<InstalledAppInfo>();
            }

            var result = new List<InstalledAppInfo?>();

            foreach (var installedApp in CollectInstalledApps())
            {
                if (installedApp?.UpgradeCode?.Equals(upgradeCode, StringComparison.OrdinalIgnoreCase) == true)
                {
                    result.Add(installedApp);
                }
            }

            return result;
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while finding application by upgrade code");
        }

        return new List<InstalledAppInfo>();
    }

    private static IEnumerable<InstalledAppInfo?> EnumerateInstalledApps(string localMachineSubPath)
    {
        using var registryKey = Registry.LocalMachine.OpenSubKey(localMachineSubPath);

        // A missing key yields an empty sequence rather than an error.
        if (registryKey == null)
        {
            yield break;
        }

        string[] subKeyNames = registryKey.GetSubKeyNames();

        foreach (string subKeyName in subKeyNames)
        {
            using RegistryKey? subKey = registryKey.OpenSubKey(subKeyName);

            if (subKey == null)
            {
                continue;
            }

            // RegistryKey.ToString returns the key's full path, such as
            // HKEY_LOCAL_MACHINE\...\subkey, and that path is what InstalledAppInfo receives; the
            // subkey is disposed when the loop body ends.
            yield return new InstalledAppInfo(subKey.ToString());
        }
    }
}
