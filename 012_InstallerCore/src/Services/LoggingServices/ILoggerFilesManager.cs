/*
 * Decides where the installer's logs go. It gives default, temporary and additional paths, and
 * covers a log file from naming (by prefix, creation time and whether it is an uninstallation) and
 * directory setup, through creation, to cleanup of the top directory and copying to the additional
 * location when needed.
 */
namespace Installer.Core.Services.LoggingServices;

public interface ILoggerFilesManager
{
    string DefaultLogFilesDirectory { get; }
    string DefaultInstallerLogFileDirectory { get; }
    string DefaultInstallerLogFileFullPath { get; }
    string TempLogFileFullPath { get; }
    string AdditionalLogFilePath { get; }
    bool CreateLogFile(string logFileFullPath);
    bool PrepareInstallerLogFileDirectory(string logFileSpecificDirectory, bool isUninstallation);
    string GenerateLogFileName(string logFilePrefix, DateTime logFileCreationTime, bool isUninstallation);
    void CleanUpTopLogDirectory();
    void CopyLogFilesToAdditionalLocationIfNeeded(string sourceFilePath);
}
