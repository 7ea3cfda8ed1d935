namespace Installer.Core.Helpers
{
    /// <summary>
    /// Path checks.
    /// </summary>
    public static class PathsManagementHelpers
    {
        /// <summary>
        /// Whether the directory holds a file of that name (a CopyFiles value that names a file
        /// rather than a section: @file or file).
        /// </summary>
        public static bool IsFileWithoutExtensionExists(string directoryPath, string fileName)
        {
            if (string.IsNullOrEmpty(directoryPath) || string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            return File.Exists(Path.Combine(directoryPath, fileName.TrimStart('@')));
        }
    }
}
