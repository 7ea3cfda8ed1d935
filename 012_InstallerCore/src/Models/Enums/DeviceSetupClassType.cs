namespace Installer.Core.Models.Enums;

/// <summary>
/// The device setup classes the installer tells apart (by the class GUID of a device or INF file).
/// </summary>
public enum DeviceSetupClassType
{
    Unknown,
    Display,
    Media,
    Extension,
    SoftwareComponent,
    System,
    USBDevice,
    General
}
