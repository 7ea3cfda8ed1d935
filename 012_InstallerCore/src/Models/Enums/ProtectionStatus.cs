namespace Installer.Core.Models.Enums;

/// <summary>
/// BitLocker protection status as Win32_EncryptableVolume.GetProtectionStatus returns it.
/// </summary>
public enum ProtectionStatus
{
    PROTECTION_OFF = 0,
    PROTECTION_ON = 1,
    PROTECTION_UNKNOWN = 2
}
