/*
 * Finds the Mup file and returns its location as a string.
 */
namespace Installer.Core.Services.Locators.MupFileLocator;

public interface IMupFileLocator
{
    string Locate();
}
