namespace Installer.Core.Models.Enums;

/// <summary>
/// What is done with the drivers of a bundle of devices.
/// </summary>
public enum DeviceOperationType
{
    Install,
    Uninstall
}
