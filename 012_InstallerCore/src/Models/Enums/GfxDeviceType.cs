namespace Installer.Core.Models.Enums;

/// <summary>
/// Whether a graphics device is built into the processor or is a separate card.
/// </summary>
public enum GfxDeviceType
{
    Unknown,
    Integrated,
    Discrete
}
