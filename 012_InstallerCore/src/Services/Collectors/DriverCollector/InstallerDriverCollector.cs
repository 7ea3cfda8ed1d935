/*
 * Locates the installer's driver package directory, finds INF files beneath it up to a bounded
 * depth, and keeps those whose location the path checker accepts. It then parses them into
 * IInfFile objects and exposes them through a lazy collection. The lazy factory runs the path
 * search, then the INF factory, and then logs the parsed file paths. Each stage catches its own
 * exceptions, logs them and falls back to an empty list, so a failure anywhere gives the awaiting
 * caller an empty collection instead of an exception.
 */
using Installer.Core.Models;
using Installer.Core.Services.Locators.FileLocator;
using Installer.Core.Services.Locators.InstallerLocator;
using Installer.Core.Services.MupHelpers.MupFileExistenceChecker;
using Installer.Core.Services.Readers.InfFilesReader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Services.Security.PathSecureLocationChecker;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Installer.Core.Services.Collectors.DriverCollector
{
    public class InstallerDriverCollector : IInstallerDriverCollector
    {
        private readonly IPathSecureLocationChecker _pathSecureLocationChecker;

        private readonly IInfFileFactory _infFileFactory;

        private readonly IFileLocator _fileLocator;

        private readonly IInstallerLocator _installerLocator;

        private readonly IMupFileExistenceChecker _mupFileExistenceChecker;

        public InstallerDriverCollector(IPathSecureLocationChecker pathSecureLocationChecker, IInfFileFactory infFileFactory, IFileLocator fileLocator, IInstallerLocator installerLocator, IMupFileExistenceChecker mupFileExistenceChecker)
        {
            _pathSecureLocationChecker = pathSecureLocationChecker;
            _infFileFactory = infFileFactory;
            _fileLocator = fileLocator;
            _installerLocator = installerLocator;
            _mupFileExistenceChecker = mupFileExistenceChecker;
            // The search and parsing run only when InstallerInfFiles is first awaited, not during
            // construction.
            InstallerInfFiles = new AsyncLazy<ICollection<IInfFile>>(GetInstallerInfFilesAsync);
        }

        public AsyncLazy<ICollection<IInfFile>> InstallerInfFiles { get; }

        private async Task<ICollection<IInfFile>> GetInstallerInfFilesAsync()
        {
            ICollection<IInfFile> installerInfFiles;
            try
            {
                // Only full path strings go to the INF factory. The FileInfo objects serve only to
                // carry the found paths.
                IEnumerable<string> installerInfFilesPathList = (await GetInstallerDirectoryInfFilePathsAsync().ConfigureAwait(continueOnCapturedContext: false)).Select((FileInfo f) => f.FullName);
                ICollection<IInfFile> infFilesCollection = await _infFileFactory.CreateInfFilesFromPathsAsync(installerInfFilesPathList).ConfigureAwait(continueOnCapturedContext: false);
                // The file list is logged only after parsing succeeds; the error path below writes
                // no list.
                Log("INF files in installer location:", infFilesCollection);
                installerInfFiles = infFilesCollection;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while searching for installer INF files.");
                installerInfFiles = new List<IInfFile>();
            }
            return installerInfFiles;
        }

        private async Task<ICollection<FileInfo>> GetInstallerDirectoryInfFilePathsAsync()
        {
            DirectoryInfo rootDirectory;
            int searchDepth;
            ICollection<FileInfo> pathOfInfs;
            try
            {
                // A null directory from the locator is turned into an exception, so it reaches the
                // catch below, is logged like any other failure and leads to an empty list.
                rootDirectory = _installerLocator.LocateDriverPackageDirectory() ?? throw new InvalidOperationException("Directory of the installer is NULL.");
                // The search depth is 5 when the MUP file checker reports that the file exists,
                // and 4 otherwise.
                searchDepth = (_mupFileExistenceChecker.MupFileExists ? 5 : 4);
                // The directory walk runs on a thread-pool thread through Task.Run, so the
                // blocking file search does not hold the caller's thread.
                List<string> installerInfFiles = (await Task.Run(delegate
                    {
                        return _fileLocator.GetFiles(rootDirectory.FullName, "*.inf", searchDepth);
                    }).ConfigureAwait(continueOnCapturedContext: false)).Where(_pathSecureLocationChecker.IsSafeLocation)
                    .ToList();
                // When no file remains after the search and the location filter, a warning naming
                // the root directory is logged.
                if (installerInfFiles.Count == 0)
                {
                    Logger.Warning("The specified directory does not have any INF files. Directory root = \"" + rootDirectory.FullName + "\".");
                    return new List<FileInfo>();
                }
                pathOfInfs = installerInfFiles.Select((string path) => new FileInfo(path)).ToList();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while searching paths of the INF files in Installer directory.");
                pathOfInfs = new List<FileInfo>();
            }
            return pathOfInfs;
        }

        private void Log(string collectionHeader, ICollection<IInfFile> infFiles)
        {
            try
            {
                // A null list is turned into an exception, so it is logged through the catch
                // instead of failing inside the loop.
                if (infFiles == null)
                {
                    throw new ArgumentNullException("infFiles");
                }
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendLine();
                stringBuilder.AppendLine(collectionHeader);
                stringBuilder.AppendLine("{");
                // Each path goes on its own line as a tab, the quoted path and a comma. For
                // example, header X with one file C:\a.inf gives the lines X, {, a tab then
                // "C:\a.inf", and }.
                foreach (IInfFile item in infFiles)
                {
                    stringBuilder.Append("\t\"").Append(item.InfFilePath).AppendLine("\",");
                }
                stringBuilder.AppendLine("}");
                Logger.Message(stringBuilder.ToString());
            }
            catch (Exception ex)
            {
                // Logging failures are reported and then swallowed, so they never affect the
                // returned INF collection.
                Logger.Exception(ex, "Something went wrong while logging list of the INF files.");
            }
        }
    }
}
