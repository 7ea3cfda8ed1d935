using Installer.Core.Services.Readers.DevicesReader.DeviceModels;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader.Loaders;

/// <summary>
/// Loads a property every device has.
/// </summary>
public interface IBaseLoader
{
    void LoadProperty(BaseDevice baseDevice);
}
