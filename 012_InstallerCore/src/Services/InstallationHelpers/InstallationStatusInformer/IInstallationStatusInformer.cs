/*
 * Lets IInstallationStatusObserver instances register and unregister, and passes each installation
 * status with its message parameters on to the registered observers.
 */
using Installer.Core.Models.Enums;

namespace Installer.Core.Services.InstallationHelpers.InstallationStatusInformer;

public interface IInstallationStatusInformer
{
    void RegisterObserver(IInstallationStatusObserver observer);
    void UnregisterObserver(IInstallationStatusObserver observer);
    void NotifyObservers(InstallationStatus status, params string[] messageParameters);
}
