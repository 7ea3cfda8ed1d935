/*
 * Gets the Version of an app installer file, or null.
 */
namespace Installer.Core.Services.Collectors.AppsCollector.AppInstallerVersionCollector;

public interface IAppInstallerVersionCollector
{
    Version? Collect(string filePath);
}
