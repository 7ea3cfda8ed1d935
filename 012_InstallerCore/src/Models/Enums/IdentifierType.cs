namespace Installer.Core.Models.Enums;

/// <summary>
/// Bus enumerators of device identifiers. The member names are compared (ignoring case) with the
/// text before the first backslash of an identifier, e.g. "PCI" in PCI\VEN_8086&amp;DEV_1234.
/// </summary>
public enum IdentifierType
{
    Unknown,
    PCI,
    PNP
}
