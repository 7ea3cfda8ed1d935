using Installer.Core.Models.Enums;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.GfxDeviceTypeDefiner;

public interface IGfxDeviceTypeDefiner
{
    GfxDeviceType Define(IDevice device);
}
