using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Services.DeviceInfFileMatcher.DriverStoreInfSelector;

/// <summary>
/// Finds a device's INF files in the driver store.
/// </summary>
public interface IDriverStoreInfFileSelector
{
    /// <summary>The driver store's Intel INF files that support the device (empty when none).</summary>
    Task<ICollection<IInfFile>> CollectMatchingIntelDriversForDeviceAsync(IDevice device);

    /// <summary>The extension INF files the device uses now (empty when none).</summary>
    Task<ICollection<IInfFile>> CollectExtensionDriversInUseForDeviceAsync(IDevice device);

    /// <summary>The driver-store INF file the device uses now, or null.</summary>
    Task<IInfFile> CollectBaseDriverInUseForDeviceAsync(IDevice device);
}
