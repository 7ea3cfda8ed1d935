namespace Installer.Core.Models.Enums;

/// <summary>
/// What a graphics INF file is meant for. The order is compared (DisplayInfFile.CompareTo), the
/// least specific purpose first.
/// </summary>
public enum GfxDchInfFilePurpose
{
    Unknown,
    Legacy,
    OneCore,
    Unified,
    Integrated,
    Discrete
}
