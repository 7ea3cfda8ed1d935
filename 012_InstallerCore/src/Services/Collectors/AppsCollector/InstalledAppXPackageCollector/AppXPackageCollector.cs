/*
 * Lists and launches packaged (AppX) apps by running PowerShell and parsing its text output.
 * InstalledAppXPackages runs get-appxpackage on every access, and PackageExist and
 * GetPackageFamilyName both go through it, so each call starts a new process. Launching takes two
 * steps that share one static field: PrepareAppXToLaunch builds the start info from the family
 * name and application id, then LaunchAppX starts it.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using Installer.Core.Models;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Collectors.AppsCollector.InstalledAppXPackageCollector;

public class AppXPackageCollector : IAppXPackageCollector
{
    /// <summary>
    /// Static, so the prepared launch command is shared across all instances and overwritten by
    /// each PrepareAppXToLaunch call.
    /// </summary>
    private static ProcessStartInfo? PackageLaunchProcessStartInfo { get; set; }

    public bool PackageExist(string packageName)
    {
        return InstalledAppXPackages.Any(pack => pack.Name?.Equals(packageName, StringComparison.OrdinalIgnoreCase) ?? false);
    }

    public ICollection<AppXPackageInfo> InstalledAppXPackages
    {
        get
        {
            var consoleResult = ReadInstalledAppPackages();
            var result = new List<AppXPackageInfo>();

            var entityToDeserialize = new AppXPackageInfo();

            if (consoleResult == null)
            {
                Logger.Error("Something went wrong, while collecting info about installed app packages using \"get-appxpackage\" command.");
                return result;
            }

            // Keeping empty entries matters, because blank lines are what separate one package's
            // block from the next.
            var arr = consoleResult.Split(Environment.NewLine, StringSplitOptions.None);

            // Parse all values and set them to packages list
            foreach (var element in arr)
            {
                if (string.IsNullOrEmpty(element))
                {
                    // A blank line commits the current object and starts a fresh one; consecutive
                    // blank lines add empty objects, which the Name filter at the end drops.
                    result.Add(entityToDeserialize);
                    entityToDeserialize = new AppXPackageInfo();
                }
                else
                {
                    string propertyName = element?.Split(':').FirstOrDefault()?.Trim() ?? string.Empty;
                    // Only the first colon separates name from value, and the rest are rejoined,
                    // so a line like "InstallLocation : C:\Program Files\App" keeps "C:\Program
                    // Files\App" as its value.
                    string value = string.Join(":", element?.Split(':')?.Skip(1)) ?.Trim() ?? string.Empty;

                    entityToDeserialize.SetValue(propertyName, value);
                }
            }

            return result.Where(info => info.Name != null).ToList();
        }
    }

    public void LaunchAppX()
    {
        using var process = new Process();
        // Throws when PrepareAppXToLaunch has not run yet.
        process.StartInfo = PackageLaunchProcessStartInfo ?? throw new InvalidOperationException();
        process.Start();
    }

    public void PrepareAppXToLaunch(string packageName)
    {
        // Both lookups return null on failure, and the argument below is then built with those
        // parts empty.
        var applicationId = GetAppXApplicationId(packageName);
        var packageFamilyName = GetPackageFamilyName(packageName);

        // PowerShell is asked to run explorer with a shell:appsFolder path of the form
        // family-name!application-id; the interpolated ":" just produces a literal colon.
        PackageLaunchProcessStartInfo = new ProcessStartInfo
        {
            FileName = "powershell.exe",
            Arguments = $"explorer.exe shell{":"}appsFolder\\{packageFamilyName}!{applicationId}",
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = false
        };
    }

    private static string? GetAppXApplicationId(string packageName)
    {
        try
        {
            if (packageName == null)
            {
                throw new ArgumentNullException(nameof(packageName));
            }

            // Only letters, digits, dots, hyphens and asterisks are accepted before the name is
            // placed inside the PowerShell command text.
            if (!Regex.IsMatch(packageName, @"^[A-Za-z0-9.\-*]+$"))
            {
                Logger.Error("Cannot read application id. Package name contains unsupported characters.");
                return null;
            }

            var psi = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = "(Get-AppxPackage -Name \"" + packageName + "\" | Get-AppxPackageManifest).package.applications.application.id",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using var process = new Process { StartInfo = psi };

            process.Start();
            // Takes the first non-empty output line and strips all whitespace. When the manifest
            // lists several applications, only the first id is kept, and no output gives an empty
            // string.
            string output = Regex.Replace(process.StandardOutput.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).FirstOrDefault() ?? string.Empty, @"\s+", string.Empty);
            return output;
        }
        catch (Exception ex)
        {
            Logger.Exception(ex);
        }

        return null;
    }

    private static string? ReadInstalledAppPackages()
    {
        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = "powershell.exe",
                Arguments = "get-appxpackage",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using var process = new Process { StartInfo = psi };

            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            return output;
        }
        catch (Exception ex)
        {
            Logger.Exception(ex);
        }

        return null;
    }

    private string? GetPackageFamilyName(string packageName)
    {
        try
        {
            if (packageName == null)
            {
                throw new ArgumentNullException(nameof(packageName));
            }

            // Reuses the full package listing, so this runs get-appxpackage again.
            var package = InstalledAppXPackages.FirstOrDefault(pack => pack.Name?.Equals(packageName, StringComparison.OrdinalIgnoreCase) ?? false);
            return package?.PackageFamilyName;
        }
        catch (Exception ex)
        {
            Logger.Exception(ex);
        }

        return null;
    }
}
