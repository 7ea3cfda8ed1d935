/*
 * Writes a minidump of a chosen process into the installer's log folder through the injected dump
 * API. Three entry points choose the process by name, by object, or as the current process. Each
 * builds the target path the same way before calling CollectMiniDump. The folder is the one
 * holding the extra log file when that file exists; otherwise it is the default log folder,
 * created with its contents hidden. Every failure, including exceptions, is logged and returned as
 * false, so callers never receive an exception.
 */
using System.Diagnostics;
using System.Globalization;
using Installer.Core.Services.LoggingServices;
using Installer.Core.Services.Security.FileSystemAccessSecurityServices;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.DbghelpApi;

namespace Installer.Core.Services.Collectors.MemoryDumpCollector
{
    public class MemoryDumpCollector : IMemoryDumpCollector
    {
        private readonly ILoggerFilesManager _loggerFilesManager;
        private readonly IDbhelpApi _dbhelpApi;
        private readonly ISecuredDirectoryCreator _securedDirectoryCreator;

        public MemoryDumpCollector(ILoggerFilesManager loggerFilesManager, IDbhelpApi dbhelpApi, ISecuredDirectoryCreator securedDirectoryCreator)
        {
            _loggerFilesManager = loggerFilesManager;
            _dbhelpApi = dbhelpApi;
            _securedDirectoryCreator = securedDirectoryCreator;
        }

        public bool CollectMemoryDump(string processName, MINIDUMP_TYPE dumpType)
        {
            try
            {
                // The folder is prepared before the process lookup, so it is created even when no
                // process with that name is running.
                DirectoryInfo dumpFileTargetDirectory = GetDumpTargetDirectory();
                var dumpFileTargetFullName = GetDumpTargetFullName(processName, dumpFileTargetDirectory);

                Logger.Message($"Collecting memory dump file(type: {dumpType}, process: {processName}, location: \"{dumpFileTargetFullName}\").");

                // Only the first process with that name is dumped. GetProcessesByName takes the
                // name without the .exe extension.
                Process[] processes = Process.GetProcessesByName(processName);
                foreach (Process other in processes.Skip(1))
                {
                    other.Dispose();
                }

                using Process? process = processes.FirstOrDefault();
                if (process == null)
                {
                    Logger.Error($"Collecting memory dump file - FAILED. \"{processName}\" process does not exist.");
                    return false;
                }

                var isDumpFileCollected = _dbhelpApi.CollectMiniDump(process, dumpFileTargetFullName, dumpType);

                if (isDumpFileCollected)
                {
                    Logger.Message("Collecting memory dump file - DONE.");
                    return true;
                }

                Logger.Error("Collecting memory dump file - FAILED.");
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while collecting memory dump.");
            }

            return false;
        }

        public bool CollectMemoryDump(Process process, MINIDUMP_TYPE dumpType)
        {
            try
            {
                // The exception is thrown inside the try block, so a null process is logged by the
                // catch and reported as false instead of escaping.
                if (process == null)
                {
                    throw new ArgumentNullException(nameof(process));
                }

                DirectoryInfo dumpFileTargetDirectory = GetDumpTargetDirectory();
                var dumpFileTargetFullName = GetDumpTargetFullName(process.ProcessName, dumpFileTargetDirectory);

                Logger.Message($"Collecting memory dump file(type: {dumpType}, process: {process.ProcessName}, location: \"{dumpFileTargetFullName}\").");

                var isDumpFileCollected = _dbhelpApi.CollectMiniDump(process, dumpFileTargetFullName, dumpType);

                if (isDumpFileCollected)
                {
                    Logger.Message("Collecting memory dump file - DONE.");
                    return true;
                }

                Logger.Error("Collecting memory dump file - FAILED.");
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while collecting memory dump.");
            }

            return false;
        }

        public bool CollectMemoryDumpForCurrentProcess(MINIDUMP_TYPE dumpType)
        {
            try
            {
                // The dump targets the running installer itself, and the file is named after its
                // own process name.
                Process process = Process.GetCurrentProcess();

                DirectoryInfo dumpFileTargetDirectory = GetDumpTargetDirectory();
                var dumpFileTargetFullName = GetDumpTargetFullName(process.ProcessName, dumpFileTargetDirectory);

                Logger.Message($"Collecting memory dump file(type: {dumpType}, process: {process.ProcessName}, location: \"{dumpFileTargetFullName}\").");

                var isDumpFileCollected = _dbhelpApi.CollectMiniDump(process, dumpFileTargetFullName, dumpType);

                if (isDumpFileCollected)
                {
                    Logger.Message("Collecting memory dump file - DONE.");
                    return true;
                }

                Logger.Error("Collecting memory dump file - FAILED.");
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while collecting memory dump for current process.");
            }

            return false;
        }

        /// <summary>
        /// The template from Constants receives the process name and a local yyyyMMddTHHmmss stamp
        /// with second resolution, so two dumps of the same process within one second get the same
        /// path.
        /// </summary>
        private static string GetDumpTargetFullName(string processName, DirectoryInfo dumpFileTargetDirectory)
        {
            string dumpFileName = string.Format(
                CultureInfo.InvariantCulture,
                Constants.DefaultDumpFileNameTemplate,
                processName,
                DateTime.Now.ToString("yyyyMMddTHHmmss", CultureInfo.InvariantCulture));
            var dumpFileFullPath = Path.Combine(dumpFileTargetDirectory.FullName, dumpFileName);

            return dumpFileFullPath;
        }

        /// <summary>
        /// Returns an existing folder in every case, because both branches call CreateDirectory
        /// before the caller builds the file path.
        /// </summary>
        private DirectoryInfo GetDumpTargetDirectory()
        {
            DirectoryInfo dumpFileTargetDirectory;
            string? logFilePath = _loggerFilesManager.AdditionalLogFilePath;
            string? installerLogPath = _loggerFilesManager.DefaultInstallerLogFileFullPath;

            // Falls back to the default folder when no extra log path is set or when that file
            // does not exist yet.
            if (logFilePath == null || !File.Exists(logFilePath))
            {
                string dumpFileTargetDirectoryFullname = _loggerFilesManager.DefaultInstallerLogFileDirectory!;

                // The default folder hides the files inside it, while the extra-log branch passes
                // false, so dumps placed next to a user-chosen log stay visible.
                _securedDirectoryCreator.CreateDirectory(dumpFileTargetDirectoryFullname, hideFilesInside: true);
                dumpFileTargetDirectory = new DirectoryInfo(dumpFileTargetDirectoryFullname!);
            }
            else
            {
                dumpFileTargetDirectory = new FileInfo(logFilePath).Directory!;
                string dumpFileTargetDirectoryFullname = dumpFileTargetDirectory.FullName;
                _securedDirectoryCreator.CreateDirectory(dumpFileTargetDirectoryFullname, hideFilesInside: false);
            }

            return dumpFileTargetDirectory;
        }
    }
}
