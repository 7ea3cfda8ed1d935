using Installer.Core.Services.Readers.DevicesReader.DeviceModels;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.DisplayDeviceLoader.Loaders;

/// <summary>
/// Loads a property of a display device.
/// </summary>
public interface IDisplayLoader
{
    void Load(DisplayDevice displayDevice);
}
