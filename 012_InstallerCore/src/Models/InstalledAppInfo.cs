using Installer.Core.Utilities.Logging;
using Microsoft.Win32;

namespace Installer.Core.Models;

public class InstalledAppInfo
{
    private readonly string _cleanRegKeyPath;
    private readonly string _registryKeyPath;

    public InstalledAppInfo(string registryKeyPath)
    {
        _registryKeyPath = registryKeyPath ?? throw new ArgumentNullException(nameof(registryKeyPath));
        _cleanRegKeyPath = CleanRegistryKeyPath(registryKeyPath);
    }

    public string Name => GetAppProperty("DisplayName") ?? string.Empty;
    public string? Version => GetAppProperty("DisplayVersion");
    public string? Publisher => GetAppProperty("Publisher");
    public string? InstallLocation => GetAppProperty("InstallLocation");
    public string? UninstallString => GetAppProperty("UninstallString");
    public string? QuietUninstallString => GetAppProperty("QuietUninstallString");
    public string? UpgradeCode => GetAppProperty("BundleUpgradeCode");
    public string ProductCode => _registryKeyPath.Split('\\', StringSplitOptions.RemoveEmptyEntries).Last();

    private static string CleanRegistryKeyPath(string registryKeyPath)
    {
        if (registryKeyPath.Contains("HKEY_LOCAL_MACHINE", StringComparison.OrdinalIgnoreCase))
        {
            var clean = registryKeyPath.Split('\\', StringSplitOptions.RemoveEmptyEntries).Skip(1);

            return string.Join('\\', clean);
        }

        return registryKeyPath;
    }

    /// <summary>
    ///     Accepted values:
    /// </summary>
    /// <param name="propertyName">
    ///     <para>
    ///         "DisplayName" -> property used for identifying target application.
    ///         Can be Name from Device Program Manager Panel, or dictated by a vendor.
    ///     </para>
    ///     <para>
    ///         "DisplayVersion" -> version string
    ///     </para>
    ///     <para>
    ///         "Publisher" -> publisher name as derived from driver vendor/app developer/app maintainer.
    ///     </para>
    ///     <para>
    ///         "InstallLocation" -> install path taken from registry, can be missing ALWAYS.
    ///     </para>
    ///     <para>
    ///         "UninstallString" -> string used for launching default uninstaller with one argument (see args  tag).
    ///     </para>
    ///     <para>
    ///         "QuietUninstallString" -> string used for launching default uninstaller without any arguments.
    ///     </para>
    ///     <para>
    ///         "BundleUpgradeCode" -> string used for identifying a bundle -> can be used to link components together.
    ///     </para>
    /// </param>
    /// <returns></returns>
    private string? GetAppProperty(string propertyName)
    {
        try
        {
            using var appReg = Registry.LocalMachine.OpenSubKey(_cleanRegKeyPath);

            if (appReg is not null)
            {
                var propertyValue = appReg.GetValue(propertyName);

                return propertyValue?.ToString();
            }
        }
        catch (Exception exception)
        {
            Logger.Exception(exception,
                $"Something went wrong while getting app property. Property name = \"{propertyName ?? "NULL"}\".");
        }

        return null;
    }
}
