/*
 * Lists file paths under a root directory, given only the root, a search pattern with a
 * SearchOption, or a search pattern with a search depth.
 */
namespace Installer.Core.Services.Locators.FileLocator;

public interface IFileLocator
{
    ICollection<string> GetFiles(string rootDirectory, string searchPattern, SearchOption searchOption);
    ICollection<string> GetFiles(string rootDirectory);
    ICollection<string> GetFiles(string rootDirectory, string searchPattern, int searchDepth);
}
