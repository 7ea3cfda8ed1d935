/*
 * Declares two AsyncLazy collections of device bundles (Intel devices paired with matching INF
 * files), one also covering devices that are not present, and a method that builds such bundles
 * from any AsyncLazy device source.
 */
using Installer.Core.Models;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;

namespace Installer.Core.Services.Collectors.DeviceBundleCollector;

public interface IDeviceBundleCollector
{
    AsyncLazy<ICollection<DeviceDataBundle>> IntelDevicesWithMatchingInfFiles { get; }
    AsyncLazy<ICollection<DeviceDataBundle>> IntelDevicesWithMatchingInfFilesIncludingNotPresent { get; }
    void Reset();
    Task<ICollection<DeviceDataBundle>> GetIntelDevicesWithMatchingInfFilesAsync(AsyncLazy<ICollection<IDevice>> devicesBase);
}
