namespace Installer.Core.Models.Enums;

/// <summary>
/// Whether an operation needs a reboot (NoReboot is the default).
/// </summary>
public enum RebootType
{
    NoReboot,
    Reboot
}
