/*
 * Gets the Version of the file at a path, or null.
 */
namespace Installer.Core.Services.Collectors.AppsCollector.AppInstallerVersionCollector.Collectors;

public interface IGeneralFileVersionCollector
{
    Version? Collect(string filePath);
}
