/*
 * Reads a Version from a path; DoesCollectorSupportFile tells which files it handles.
 */
namespace Installer.Core.Services.Collectors.AppsCollector.AppInstallerVersionCollector.Collectors;

public interface IVersionCollector
{
    bool DoesCollectorSupportFile(string filePath);
    Version? Collect(string filePath);
}
