namespace Installer.Core.Services.InstallationHelpers.InstallationStatusInformer;

/// <summary>
/// Is told of each installation status (its text and parameters).
/// </summary>
public interface IInstallationStatusObserver
{
    void ReactOnInstallationStatus(string status, params string[] messageParameters);
}
