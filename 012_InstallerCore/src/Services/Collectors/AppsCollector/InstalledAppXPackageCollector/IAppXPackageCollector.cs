/*
 * Lists installed AppX packages, checks whether a package exists by name, and prepares and
 * launches an AppX app.
 */
using Installer.Core.Models;

namespace Installer.Core.Services.Collectors.AppsCollector.InstalledAppXPackageCollector;

public interface IAppXPackageCollector
{
    bool PackageExist(string packageName);
    ICollection<AppXPackageInfo> InstalledAppXPackages { get; }
    void LaunchAppX();
    void PrepareAppXToLaunch(string packageName);
}
