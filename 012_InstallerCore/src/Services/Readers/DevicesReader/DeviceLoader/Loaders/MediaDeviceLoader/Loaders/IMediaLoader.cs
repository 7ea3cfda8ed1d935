using Installer.Core.Services.Readers.DevicesReader.DeviceModels;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.MediaDeviceLoader.Loaders;

/// <summary>
/// Loads a property of a media device.
/// </summary>
public interface IMediaLoader
{
    void Load(MediaDevice mediaDevice);
}
