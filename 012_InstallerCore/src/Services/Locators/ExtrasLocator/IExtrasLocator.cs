/*
 * Gives the extras directory and the shader binaries directory as DirectoryInfo values.
 */
namespace Installer.Core.Services.Locators.ExtrasLocator;

public interface IExtrasLocator
{
    DirectoryInfo LocateExtrasDirectory();
    DirectoryInfo LocateShaderBinariesDirectory();
}
