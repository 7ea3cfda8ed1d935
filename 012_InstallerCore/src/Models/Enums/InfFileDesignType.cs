namespace Installer.Core.Models.Enums;

/// <summary>
/// The driver design an INF file follows: declarative componentized (DCH) or the older DC design.
/// </summary>
public enum InfFileDesignType
{
    Unknown,
    Dc,
    Dch
}
