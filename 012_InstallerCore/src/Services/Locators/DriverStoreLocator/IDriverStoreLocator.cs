/*
 * Gives the driver store directory as a DirectoryInfo.
 */
namespace Installer.Core.Services.Locators.DriverStoreLocator;

public interface IDriverStoreLocator
{
    DirectoryInfo LocateDriverStoreDirectory();
}
