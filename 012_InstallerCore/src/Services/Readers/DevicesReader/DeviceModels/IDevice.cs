using Installer.Core.Models.Enums;
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.IdentifierTypes;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader.Loaders;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceModels;

/// <summary>
/// A device read from Device Manager; the setup class tells which kind (display, media ...) it is.
/// </summary>
public interface IDevice
{
    DeviceSetupClassType SetupClassType { get; }
    DeviceInfo DeviceInfo { get; set; }
    Guid ClassGuid { get; set; }
    string? DeviceInstancePath { get; set; }
    string? DeviceDriverInfPath { get; set; }
    string? DriverKey { get; set; }
    string? DisplayName { get; set; }
    string? Manufacturer { get; set; }
    string? Version { get; set; }
    string? DriverStoreLocationPath { get; set; }
    IList<IIdentifier> HardwareIds { get; set; }
    int? DeviceProblemCode { get; set; }
    IList<ExtendedConfigurationEntry> ExtendedConfigurationIds { get; set; }
}
