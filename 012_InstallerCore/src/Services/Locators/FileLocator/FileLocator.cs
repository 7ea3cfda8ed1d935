/*
 * Thin wrappers over .NET directory listing that give back full file paths. The first two
 * overloads pass straight through to Directory.GetFiles. The third walks subfolders recursively
 * down to a given depth and lists files from deeper folders before those of the root folder. None
 * of them catches errors, so a missing or inaccessible folder throws to the caller.
 */
using System.Collections.Generic;
using System.IO;


namespace Installer.Core.Services.Locators.FileLocator
{
    public class FileLocator : IFileLocator
    {
        /// <summary>
        /// Returns file names from given folder that fit to the specified parameters.
        /// </summary>
        /// <param name="rootDirectory">Folder for searching.</param>
        /// <param name="searchPattern">Pattern</param>
        /// <param name="searchOption">Search options to specify to include or exclude subdirectories from the search.</param>
        /// <returns>The file or files that match the search pattern, or an empty array if no files are found.</returns>
        public ICollection<string> GetFiles(string rootDirectory, string searchPattern, SearchOption searchOption)
        {
            // Directory.GetFiles returns an array, which satisfies ICollection<string> but has a
            // fixed size, so calling Add on the result throws NotSupportedException.
            return Directory.GetFiles(rootDirectory, searchPattern, searchOption);
        }

        /// <summary>
        /// Returns the names of all files in the specified directory.
        /// </summary>
        /// <param name="rootDirectory">Folder for searching.</param>
        /// <returns>An collection of the file or files that match the search pattern, or an empty array if no files are found.</returns>
        public ICollection<string> GetFiles(string rootDirectory)
        {
            return Directory.GetFiles(rootDirectory);
        }

        /// <summary>
        /// Gets the names of all files in the specified directory based on search pattern. Extended with searching depth.
        /// </summary>
        /// <param name="rootDirectory">Folder for searching.</param>
        /// <param name="searchPattern">Pattern</param>
        /// <param name="searchDepth">Depth for searching.</param>
        /// <returns>The file or files that match the search pattern, or an empty array if no files are found.</returns>
        public ICollection<string> GetFiles(string rootDirectory, string searchPattern, int searchDepth)
        {
            var files = new List<string>();
            // Depth 0 lists only rootDirectory, depth 1 adds its direct subfolders, and so on; a
            // negative depth acts like 0. Example: depth 1 on folder A with subfolder B returns
            // B's matches first, then A's.
            foreach (var directory in Directory.EnumerateDirectories(rootDirectory))
            {
                if (searchDepth > 0)
                {
                    var value = GetFiles(directory, searchPattern, searchDepth - 1);
                    files.AddRange(value);
                }
            }

            // The pattern is applied to this folder's files only; subfolders were handled by the
            // recursion above.
            files.AddRange(Directory.EnumerateFiles(rootDirectory, searchPattern));

            // Returns a new list that holds every match from this level and all deeper levels.
            return new List<string>(files);
        }
    }
}
