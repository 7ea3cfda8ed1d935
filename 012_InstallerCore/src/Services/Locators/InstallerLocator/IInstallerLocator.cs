/*
 * Gives the driver package directory and the installer's file name.
 */
namespace Installer.Core.Services.Locators.InstallerLocator;

public interface IInstallerLocator
{
    DirectoryInfo LocateDriverPackageDirectory();
    string GetInstallerFileName();
}
