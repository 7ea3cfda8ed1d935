namespace Installer.Core.Models.Enums;

/// <summary>
/// Stages of an installation reported to the installation status observers.
/// </summary>
public enum InstallationStatus
{
    InitializingInstallation,
    CollectingInfoAboutDrivers,
    PreparingDriverResources,
    CleaningUpOldDrivers,
    UninstallingGraphicsDriver,
    UninstallingAudioDriver,
    InstallingNewGraphicsDriver,
    InstallingNewAudioDriver,
    InstallingExtras,
    FirmwareUpdateInProgress,
    FWUpdateServiceStart,
    FinalizingDriverOperation,
    RevertingDriverOperations,
    FinalizingInstallation
}
