using Installer.Core.Models.Enums;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders;

/// <summary>
/// Loads the properties of the devices of one setup class (LoaderTarget).
/// </summary>
public interface ILoader
{
    DeviceSetupClassType LoaderTarget { get; }
    void Load(IDevice device);
}
