/*
 * Reads the version of the file at the given path as a Version.
 */
namespace Installer.Core.Services.GeneralHelpers.FileHelpers.FileWrappers;

public interface IFileWrappers
{
    Version GetFileVersion(string filePath);
}
