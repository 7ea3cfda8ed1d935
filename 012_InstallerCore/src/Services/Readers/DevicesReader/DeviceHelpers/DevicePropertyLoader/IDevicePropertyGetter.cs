using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DevicePropertyLoader;

/// <summary>
/// Reads a Device Manager property of a device.
/// </summary>
public interface IDevicePropertyGetter
{
    /// <summary>The property's value as T, or default when the device lacks it.</summary>
    T TryGetProperty<T>(GenericDevicePropertyKey propertyKey, DeviceInfo deviceInfo);
}
