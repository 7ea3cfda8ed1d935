/*
 * Finds a device's INF files in the driver store: the store's Intel INF files that support the
 * device, the extension INF files its extended configuration ids name (published names, located in
 * the store through SetupApi), and the INF file its driver comes from now. Failures are logged and
 * give empty collections (or null for the base INF).
 */
using Installer.Core.Services.Collectors.DriverCollector;
using Installer.Core.Services.DeviceInfFileMatcher.CompatibilityValidator;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader.Loaders;
using Installer.Core.Services.Readers.InfFilesReader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.SetupApi;

namespace Installer.Core.Services.DeviceInfFileMatcher.DriverStoreInfSelector;

public class DriverStoreInfFileSelector : IDriverStoreInfFileSelector
{
    private readonly IDriverStoreDriverCollector _driverStoreDriverCollector;
    private readonly ICompatibilityValidationManager _compatibilityValidationManager;
    private readonly IInfFileFactory _infFileFactory;

    public DriverStoreInfFileSelector(IDriverStoreDriverCollector driverStoreDriverCollector,
        ICompatibilityValidationManager compatibilityValidationManager, IInfFileFactory infFileFactory)
    {
        _driverStoreDriverCollector = driverStoreDriverCollector;
        _compatibilityValidationManager = compatibilityValidationManager;
        _infFileFactory = infFileFactory;
    }

    /// <summary>
    /// Awaits the collector's IntelInfFiles, then lets the compatibility manager filter them
    /// against the device. A null device throws inside the try, so it is logged and gives an empty
    /// list, as does any failure of the collector.
    /// </summary>
    public async Task<ICollection<IInfFile>> CollectMatchingIntelDriversForDeviceAsync(IDevice device)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(device);
            var driverStoreInfFiles = await _driverStoreDriverCollector.IntelInfFiles;
            return _compatibilityValidationManager.SelectInfsThatSupportDevice(device, driverStoreInfFiles).ToList();
        }
        catch (Exception ex)
        {
            // The message falls back to NULL for the device name, because a null device reaches
            // this handler through the check above.
            Logger.Exception(ex, $"Something went wrong while collecting matching Driver Store INF files for device \"{device?.DisplayName ?? "NULL"}\"");
        }

        return new List<IInfFile>();
    }

    public async Task<ICollection<IInfFile>> CollectExtensionDriversInUseForDeviceAsync(IDevice device)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(device);
            // Builds driver-store paths from the extended configuration entries. Null entries and
            // blank published names are dropped, and names that differ only in case are merged
            // before SetupApi is asked, so a.inf and A.INF give one lookup. Paths whose file does
            // not exist are skipped.
            var paths = (device.ExtendedConfigurationIds ?? Enumerable.Empty<ExtendedConfigurationEntry>())
                .Select(e => e?.PublishedOEMInfFileName)
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(n => SetupApi.GetInfDriverStoreLocation(n!))
                .Where(File.Exists)
                .ToList();

            // Skips the factory when no path is left, so the factory is never called with an empty
            // list. ConfigureAwait(false) lets the rest of the method run on any thread.
            return paths.Count == 0 ? new List<IInfFile>() : await _infFileFactory.CreateInfFilesFromPathsAsync(paths).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, $"Something went wrong while collecting extension INF files in use by device \"{device?.DisplayName ?? "NULL"}\"");
        }

        return new List<IInfFile>();
    }

    public async Task<IInfFile> CollectBaseDriverInUseForDeviceAsync(IDevice device)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(device);
            // A null or empty DriverStoreLocationPath leads straight to the null return without
            // any log entry, so callers must check for null even though the return type is not
            // nullable.
            if (!string.IsNullOrEmpty(device.DriverStoreLocationPath))
            {
                // The null-forgiving operator passes on whatever the factory returns, null
                // included.
                return (await _infFileFactory.CreateInfFileAsync(device.DriverStoreLocationPath).ConfigureAwait(false))!;
            }
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, $"Something went wrong while collecting the INF file in use by device \"{device?.DisplayName ?? "NULL"}\"");
        }

        // Every path that does not return from the factory ends here. This includes a null device
        // and a factory failure, both logged first.
        return null!;
    }
}
