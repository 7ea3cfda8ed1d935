/*
 * Finds the vendor's display INF files in the Windows driver store and logs where each one sits.
 * The search runs once, on the first await of the lazy property. It lists *.inf files to a fixed
 * depth, keeps those whose path ends with a supported or basic-display-adapter file name, parses
 * them through the INF factory, and keeps only files whose manufacturer flag is true. The result
 * stays cached until Reset restarts the lazy value. Any failure is logged and yields an empty
 * list.
 */
using System.Text;
using Installer.Core.Models;
using Installer.Core.Services.Locators.DriverStoreLocator;
using Installer.Core.Services.Locators.FileLocator;
using Installer.Core.Services.Readers.InfFilesReader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.SetupApi;

namespace Installer.Core.Services.Collectors.DriverCollector;

public class DriverStoreDriverCollector : IDriverStoreDriverCollector
{
    /// <summary>
    /// Passed to the file locator as the search depth; results are still filtered by file name
    /// afterwards.
    /// </summary>
    private const int DriverStoreSearchingFolderDepth = 1;
    private readonly IDriverStoreLocator _driverStoreLocator;
    private readonly IFileLocator _fileLocator;
    private readonly IInfFileFactory _infFileFactory;

    public DriverStoreDriverCollector(
        IDriverStoreLocator driverStoreLocator,
        IFileLocator fileLocator,
        IInfFileFactory infFileFactory)
    {
        _driverStoreLocator = driverStoreLocator;
        _fileLocator = fileLocator;
        _infFileFactory = infFileFactory;

        // The delegate is stored here but runs only when the lazy property is first awaited, so
        // constructing the collector does no disk work.
        IntelInfFiles = new AsyncLazy<ICollection<IInfFile>>(GetIntelInfFilesAsync);
    }

    /// <summary>
    /// Gets lazy set of Intel-based INF files present in DriverStore.
    /// </summary>
    /// <remarks>Will not reset by itself.</remarks>
    public AsyncLazy<ICollection<IInfFile>> IntelInfFiles { get; }

    /// <summary>
    /// Restarting discards the cached result, so the next await repeats the whole search and the
    /// logging.
    /// </summary>
    public void Reset()
    {
        IntelInfFiles.Restart();
    }

    private async Task<ICollection<IInfFile>> GetIntelInfFilesAsync()
    {
        try
        {
            DirectoryInfo driverStoreDirectory = _driverStoreLocator.LocateDriverStoreDirectory();
            // The blocking directory walk runs on a thread-pool task so the caller is not held,
            // and ConfigureAwait(false) lets the rest continue on any thread. Name filtering is a
            // case-insensitive suffix match.
            List<string> allDriverStoreInfFilePathsThatMatchesCriteria = (await Task.Run(() =>
                        _fileLocator.GetFiles(driverStoreDirectory.FullName, "*.inf", DriverStoreSearchingFolderDepth))
                    .ConfigureAwait(false))
                .Where(f => IsSupportedInfFile(f) || IsBasicDisplayAdapter(f)).ToList();

            // A name match alone is not enough: only files whose parsed manufacturer flag is true
            // are kept.
            List<IInfFile> intelInfFiles = (await _infFileFactory
                .CreateInfFilesFromPathsAsync(allDriverStoreInfFilePathsThatMatchesCriteria).ConfigureAwait(false))
                .Where(i => i.IsIntelManufacturer)
                .ToList();

            // Logging performs two SetupApi lookups per kept file, which adds to the cost of the
            // first await.
            Log("Supported INF files in DriverStore:",
                GetInfFileInfos(intelInfFiles));
            return intelInfFiles;
        }
        catch (Exception e)
        {
            Logger.Exception(e, "Something went wrong while searching for Intel INF files in DriverStore.");
        }

        // Reached only after an exception, so callers cannot tell a failed search from a store
        // with no matching files.
        return new List<IInfFile>();
    }

    /// <summary>
    /// Errors raised while formatting are logged and swallowed here, so a logging problem never
    /// discards the files that were found.
    /// </summary>
    private void Log(string collectionHeader, ICollection<(string driverStoreLocation, string? publishedName)> infFileInfos)
    {
        try
        {
            if (infFileInfos == null)
            {
                throw new ArgumentNullException(nameof(infFileInfos));
            }

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine();
            stringBuilder.AppendLine(collectionHeader);
            stringBuilder.AppendLine("{");

            foreach ((string driverStoreLocation, string? publishedName) infFileInfo in infFileInfos)
            {
                stringBuilder.AppendLine("\t{");
                stringBuilder.AppendLine($"\t\tDriver Store location: \"{infFileInfo.driverStoreLocation}\"");
                stringBuilder.AppendLine($"\t\tPublished name: \"{infFileInfo.publishedName}\"");
                stringBuilder.AppendLine("\t}");
            }

            stringBuilder.AppendLine("}");
            Logger.Message(stringBuilder.ToString());
        }
        catch (Exception e)
        {
            Logger.Exception(e, "Something went wrong while logging list of the INF files.");
        }
    }

    private ICollection<(string driverStoreLocation, string? publishedName)> GetInfFileInfos(
        ICollection<IInfFile> infFiles)
    {
        List<(string driverStoreLocation, string? publishedName)> infInfos = new();
        foreach (IInfFile infFile in infFiles)
        {
            // The published name is derived from the store location returned by the first lookup,
            // not from the original file path.
            string? driverStoreLocation = SetupApi.GetInfDriverStoreLocation(infFile.InfFilePath);
            string? publishedName = SetupApi.GetInfPublishedName(driverStoreLocation);
            infInfos.Add((driverStoreLocation, publishedName));
        }

        return infInfos;
    }

    /// <summary>
    /// Both name checks are suffix matches, so any path ending with a listed name passes, including
    /// one with an extra prefix.
    /// </summary>
    private bool IsBasicDisplayAdapter(string infFilePath)
    {
        return Constants.BasicDisplayAdapterInfFileNames.Any(n => infFilePath.EndsWith(n, StringComparison.OrdinalIgnoreCase));
    }

    private bool IsSupportedInfFile(string infFilePath)
    {
        return Constants.SupportedInfFileNames.Any(n => infFilePath.EndsWith(n, StringComparison.OrdinalIgnoreCase));
    }
}
