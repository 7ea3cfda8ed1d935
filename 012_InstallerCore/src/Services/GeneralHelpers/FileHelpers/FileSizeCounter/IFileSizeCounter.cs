/*
 * Returns the size of the file at the given path as a long.
 */
namespace Installer.Core.Services.GeneralHelpers.FileHelpers.FileSizeCounter;

public interface IFileSizeCounter
{
    long GetFileSize(string path);
}
