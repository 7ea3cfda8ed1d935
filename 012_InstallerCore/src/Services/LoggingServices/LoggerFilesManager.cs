/*
 * Decides where installer and uninstaller logs are written and keeps the log folders tidy. Paths
 * are built from the machine-wide application data folder and configured sub-paths. The per-run
 * file name comes from the process start time and the uninstall switch and is computed only once;
 * a fixed name is used when a single log file is requested. PrepareInstallerLogFileDirectory is
 * meant to run before a new log is created: it deletes expired unrelated files, subfolders that
 * have no subfolders of their own, and timestamped logs beyond the retention limit. After logging,
 * the log and the files beside it that share its name can be copied to the folder of the report
 * path given on the command line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Installer.Core.Extensions;
using Installer.Core.Services.CommandLineArgsParser;
using Installer.Core.Services.Locators.FileLocator;
using Installer.Core.Utilities.Logging;


namespace Installer.Core.Services.LoggingServices
{
    public class LoggerFilesManager : ILoggerFilesManager
    {
        /// <summary>
        /// Retention count used by PrepareInstallerLogFileDirectory, which keeps only LogFilesLimit
        /// - 1 older runs of the current type so that the log about to be created brings the total
        /// to this number.
        /// </summary>
        public const int LogFilesLimit = 5;

        private readonly IArgsParserService _argsParserService;
        private readonly IFileLocator _fileLocator;

        /// <summary>
        /// Cache for DefaultInstallerLogFileFullPath; it stays null until the first read, and after
        /// that the path is fixed for the life of this object.
        /// </summary>
        private string _defaultInstallerLogFileFullPath;

        public LoggerFilesManager(IArgsParserService argsParserService, IFileLocator fileLocator)
        {
	        _argsParserService = argsParserService;
	        _fileLocator = fileLocator;
        }

        /// <summary>
        /// Root log folder under the common application data folder; the single-file log, the Temp
        /// log and the installer subfolder all live here.
        /// </summary>
        public string DefaultLogFilesDirectory =>
	        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
		        Constants.DefaultLogFileDirectorySubPath);

        public string DefaultInstallerLogFileDirectory =>
            Path.Combine(DefaultLogFilesDirectory, Constants.DefaultInstallerLogFileSpecificDirectoryName);

        public string DefaultInstallerLogFileFullPath
        {
            get
            {
                if (_defaultInstallerLogFileFullPath != null)
                {
                    return _defaultInstallerLogFileFullPath;
                }

                // With the single-log switch every run writes to the same fixed <prefix>.log in
                // the root folder. Otherwise the file goes into the installer subfolder and
                // carries the process start time, as <prefix>_<yyyyMMdd>_<HHmmss>_Install.log or
                // _Uninstall.log, so the name stays the same for the whole process.
                _defaultInstallerLogFileFullPath = _argsParserService.ParsedSwitches.SingleLogFile 
					? Path.Combine(DefaultLogFilesDirectory, Constants.DefaultInstallerLogFilePrefix + ".log") 
					: Path.Combine(DefaultInstallerLogFileDirectory, this.GenerateLogFileName(Constants.DefaultInstallerLogFilePrefix, Process.GetCurrentProcess().StartTime, _argsParserService.ParsedSwitches.UninstallerMode));
                return _defaultInstallerLogFileFullPath;
            }
        }

        /// <summary>
        /// Fixed path in a Temp subfolder of the root log folder; it has no timestamp, so it is the
        /// same on every run.
        /// </summary>
        public string TempLogFileFullPath => Path.Combine(DefaultLogFilesDirectory, "Temp", "TempLog.log");

        /// <summary>
        /// Returns the report switch as given, or null when there are no parsed switches or no
        /// report value; only the directory part of this path is used for copies.
        /// </summary>
        public string AdditionalLogFilePath
        {
            get
            {
                if (_argsParserService.ParsedSwitches?.Report != null)
                {
                    return _argsParserService.ParsedSwitches?.Report;
                }

                return null;
            }
        }

        /// <summary>
        /// Creates the parent folder if it is missing, then creates an empty file only when none
        /// exists, so an existing log is kept and not truncated. Returns true if the file was
        /// already there or was created, and false with a logged error otherwise, e.g. when the
        /// path has no directory part.
        /// </summary>
        public bool CreateLogFile(string logFileFullPath)
        {
            try
            {
                var logDirectoryPath = Path.GetDirectoryName(logFileFullPath);

                if (!Directory.Exists(logDirectoryPath))
                {
                    Directory.CreateDirectory(logDirectoryPath);
                }

                try
                {
                    // Create a new Log File:
                    if (!File.Exists(logFileFullPath))
                    {
                        // The empty using disposes the new stream at once, so no handle to the
                        // file stays open.
                        using (File.Create(logFileFullPath))
                        {
                        }
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Exception(e, $"Something went wrong while attempting to create the log file \"{logFileFullPath ?? "NULL"}\"");
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong during log file creation. Path = \"{logFileFullPath ?? "NULL"}\"");
            }
            return false;
        }

        /// <summary>
        /// Returns false only when an error escapes the per-item try blocks, e.g. when the folder
        /// can't be created or listed; a failure to delete a single file or folder is logged and
        /// skipped.
        /// </summary>
        public bool PrepareInstallerLogFileDirectory(string logFileSpecificDirectory, bool isUninstallation)
        {
            try
            {
                if (!Directory.Exists(logFileSpecificDirectory))
                {
                    Directory.CreateDirectory(logFileSpecificDirectory);
                }

                // Log names carry an _<8 digits>_<6 digits>_ stamp from GenerateLogFileName. The
                // Install pattern can't match an Uninstall name, because the underscore must come
                // directly before Install. Matching runs on the full path, not only the file name.
                var uninstallerLogRegex = new Regex(@"_\d{8}_\d{6}_Uninstall");
                var installerLogRegex = new Regex(@"_\d{8}_\d{6}_Install");

                // regex selects logs of the current run's type, and regex2 selects logs of the
                // other type.
                var regex = isUninstallation ? uninstallerLogRegex : installerLogRegex;
                var regex2 = isUninstallation ? installerLogRegex : uninstallerLogRegex;

                // Get all log files and sort them by last write time
                var files = Directory.GetFiles(logFileSpecificDirectory)
                    .Where(p => regex.IsMatch(p) || regex2.IsMatch(p))
                    .OrderByDescending(file => new FileInfo(file).LastWriteTime)
                    .ToArray();

                // Only top-level files that carry a stamp are protected here. Every other file,
                // including stamped logs inside subfolders, is deleted once its last write is
                // older than the expiration period.
                foreach (var file in Directory.GetFiles(logFileSpecificDirectory, "*.*", SearchOption.AllDirectories)
                             .Except(files)
                             .Where(f => IsOlderThanSpecifiedDays(f, 7))
                             .ToList())
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        Logger.Exception(e, "Something went wrong while attemping to remove expired file from log file directory. \"" + file + "\"");
                    }
                }

                //remove directories without subdirectories
                foreach (var directory in Directory.GetDirectories(logFileSpecificDirectory))
                {
                    // A subfolder with no subfolders of its own is deleted together with every
                    // file it still holds, whatever their age; a folder that does have subfolders
                    // is kept. The Exists check skips folders that are already gone.
                    if (Directory.Exists(directory) && Directory.GetDirectories(directory).Any() == false)
                    {
                        try
                        {
                            Directory.Delete(directory, true);
                        }
                        catch (Exception e)
                        {
                            Logger.Exception(e, $"Something went wrong while removing all directories from installer log file location");
                        }
                    }
                }

                // Separate opposite type log files:
                var limit = LogFilesLimit - 1;

                // Despite its name, this dictionary groups files of the current run's type, as
                // matched by regex. Each key is the whole matched stamp, such as
                // _<date>_<time>_Install, so all files of one run share a group. Groups are added
                // in file order, newest first.
                var uninstallerFilesGrouped = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();

                foreach (var file in files)
                {
                    var match = regex.Match(file);
                    if (match.Success)
                    {
                        var key = match.Groups[0].Value;
                        if (!uninstallerFilesGrouped.ContainsKey(key))
                        {
                            uninstallerFilesGrouped[key] = new System.Collections.Generic.List<string>();
                        }
                        uninstallerFilesGrouped[key].Add(file);
                    }
                }

                // Groups the files of the other type, keyed the same way.
                var installerFilesGrouped = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>();
                foreach (var file in files)
                {
                    var match = regex2.Match(file);
                    if (match.Success)
                    {
                        var key = match.Groups[0].Value;
                        if (!installerFilesGrouped.ContainsKey(key))
                        {
                            installerFilesGrouped[key] = new System.Collections.Generic.List<string>();
                        }
                        installerFilesGrouped[key].Add(file);
                    }
                }

                // Move from other type grouped files
                foreach (var file in installerFilesGrouped.SelectMany(c => c.Value))
                {
                    // Any path that also matches the other type's pattern is taken out of the
                    // current-type groups, so this trimming never deletes it; a group emptied this
                    // way stays in the dictionary with no files.
                    foreach (var group in uninstallerFilesGrouped.Where(f => f.Value.Any(v => v.Equals(file, StringComparison.Ordinal))))
                    {
                        group.Value.Remove(file);
                    }
                }


                // Empty groups are dropped before counting. The first limit groups, the newest
                // runs, are kept, and every file in the remaining groups is deleted. Example: with
                // six Install runs and a limit of 4, the files of the two oldest runs are removed.
                foreach (var file in uninstallerFilesGrouped.Where(group => !string.IsNullOrEmpty(group.Key) && group.Value.Count > 0)
                             .Skip(limit).ToList()
                             .SelectMany(c => c.Value))
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        Logger.Exception(e, $"Something went wrong while removing log files which exceeded limit of {limit}");
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while preparing installer log file directory.");
            }
            return false;
        }

        public string GenerateLogFileName(string logFilePrefix, DateTime logFileCreationTime, bool isUninstallation)
        {
            try
            {
                // The stamp must keep this digit layout, because PrepareInstallerLogFileDirectory
                // recognises logs only by the _8 digits_6 digits_Install or _Uninstall pattern.
                var format = "yyyyMMdd_HHmmss";
                var datePart = logFileCreationTime.ToString(format);
                return isUninstallation ? $"{logFilePrefix}_{datePart}_Uninstall" + ".log" : 
	                $"{logFilePrefix}_{datePart}_Install" + ".log";
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong while generating log file name with prefix: \"{logFilePrefix}\" and creation dateL \"{logFileCreationTime}\"");
            }
            return null;
        }

        /// <summary>
        /// Deletes only top-level files in the root log folder whose last write is older than the
        /// expiration period; subfolders and their contents are left alone, and a file that can't
        /// be deleted is logged and skipped.
        /// </summary>
        public void CleanUpTopLogDirectory()
        {
            try
            {
                foreach (var file in Directory
                             .GetFiles(DefaultLogFilesDirectory, "*.*", SearchOption.TopDirectoryOnly)
                             .Where(f =>
                             {
                                 return IsOlderThanSpecifiedDays(f, 7);
                             }).ToList())
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        Logger.Exception(e, $"Something went wrong while attemping to remove expired file from top log file directory. \"" + file + "\"");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while cleaning log top directory");
            }
        }

        /// <summary>
        /// Copies the given log into the folder of the report path, overwriting any existing copy,
        /// and then copies the files beside it that share its name. When there is no report switch,
        /// the directory is null and the copy is logged as a failure. A bare file name as report
        /// path gives an empty directory, so the files land in the current working directory.
        /// </summary>
        public void CopyLogFilesToAdditionalLocationIfNeeded(string sourceFilePath)
        {
            try
            {
                if (!File.Exists(sourceFilePath))
                {
                    throw new FileNotFoundException($"The source file does not exist. Path = \"{sourceFilePath ?? "NULL"}\"");
                }

                var targetDirectory = Path.GetDirectoryName(AdditionalLogFilePath);
                if (targetDirectory == null)
                {
                    throw new InvalidOperationException("Cannot copy file to additional location. The target directory is null or empty");
                }
                var sourceFileName = Path.GetFileName(sourceFilePath);
                var targetFilePath = Path.Combine(targetDirectory, sourceFileName);

                File.Copy(sourceFilePath, targetFilePath, true);
                // The base*.* pattern used below also matches the main log, so the main log is
                // copied a second time with overwrite.
                CopyExtraLogFiles(sourceFilePath, targetDirectory);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while coping the log to additional location");
            }
        }

        private void CopyExtraLogFiles(string sourceFilePath, string targetDirectory)
        {
            try
            {
                if (!File.Exists(sourceFilePath))
                {
                    throw new FileNotFoundException($"The source file does not exist. Path = \"{sourceFilePath ?? "NULL"}\"");
                }

                var sourceNameWithoutExtension = Path.GetFileNameWithoutExtension(sourceFilePath);
                var sourceDirectory = Path.GetDirectoryName(sourceFilePath);
                // Picks up every file in the log's own folder, not its subfolders, whose name
                // starts with the log's name without its extension; any failure stops the
                // remaining copies and is logged.
                foreach (var file in _fileLocator.GetFiles(sourceDirectory, sourceNameWithoutExtension + "*.*",
                             SearchOption.TopDirectoryOnly))
                {
                    var sourceFileName = Path.GetFileName(file);
                    File.Copy(file, Path.Combine(targetDirectory, sourceFileName), true);
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while coping extra log files to additional location");
            }
        }

        /// <summary>
        /// Compares the file's local last write time with now minus the configured expiration days;
        /// the days argument plays no part. A missing file counts as not expired, so it is never
        /// picked for deletion.
        /// </summary>
        private bool IsOlderThanSpecifiedDays(string filePath, int days)
        {
            if (File.Exists(filePath) == false)
            {
                return false;
            }
            var fileInfo = File.GetLastWriteTime(filePath);
            var limit = DateTime.Now.AddDays(Constants.DefaultLogExpirationTimeInDays * -1);
            return fileInfo.CompareTo(limit) < 0;
        }
    }
}
