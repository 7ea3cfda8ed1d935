namespace Installer.Core.Models.Enums;

/// <summary>
/// Kinds of DDInstall sections. Apart from Unknown, Main and Error, the member names are the
/// suffixes of the section names ([install.HW], [install.Services], [install.Components]).
/// </summary>
public enum DDInstallSectionType
{
    Unknown,
    Main,
    HW,
    Services,
    Components,
    Error
}
