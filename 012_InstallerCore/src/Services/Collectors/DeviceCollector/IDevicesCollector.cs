/*
 * Declares AsyncLazy collections of supported devices, one of them also including devices that are
 * not present, with a Reset beside them.
 */
using Installer.Core.Models;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;

namespace Installer.Core.Services.Collectors.DeviceCollector;

public interface IDevicesCollector
{
    AsyncLazy<ICollection<IDevice>> SupportedDevices { get; }
    AsyncLazy<ICollection<IDevice>> SupportedDevicesIncludingNotPresent { get; }
    void Reset();
}
