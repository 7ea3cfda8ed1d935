using Installer.Core.Services.Readers.DevicesReader.DeviceModels;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader;

public interface IDeviceLoader
{
    void Load(IDevice device);
}
