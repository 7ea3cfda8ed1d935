using System;
using System.IO;

using TELVIRIX.Common;

namespace TELVIRIX.IO;

/// <summary>
///     File operations
/// </summary>
internal static class Storage
{

    /// <summary>
    ///     Move a file to a new destination
    /// </summary>
    /// <param name="sourcePath">The full source path of the file</param>
    /// <param name="destinationPath">The full destination path</param>
    /// <param name="overwriteIfExists">Overwrite the file at the destination path if it already exists</param>
    internal static void MoveFile(string sourcePath, string destinationPath, bool overwriteIfExists = true)
    {
        CreateDirIfNotExists(Path.GetDirectoryName(destinationPath) ?? throw new InvalidOperationException());

        // Delete file if it exists
        if (File.Exists(destinationPath) & overwriteIfExists)
        {
            File.Delete(destinationPath);
        }

        // Move/Overwrite
        File.Move(sourcePath, destinationPath);
    }

    /// <summary>
    ///     Creates the directory if it does not exist
    /// </summary>
    /// <param name="destinationPath">The full destination path</param>
    internal static void CreateDirIfNotExists(string destinationPath)
    {
        var dest = new DirectoryInfo(destinationPath);

        if (!dest.Exists)
        {
            Directory.CreateDirectory(dest.FullName);
        }
    }

    /// <summary>
    ///     Clears a directory
    /// </summary>
    /// <param name="path">The full path to the directory</param>
    /// <param name="removeDir">Whether to remove the directory after clearing it</param>
    internal static void ClearDirectory(string path, bool removeDir = false)
    {
        try
        {
            var di = new DirectoryInfo(path);
            foreach (FileInfo file in di.GetFiles())
            {
                file.Delete();
            }

            foreach (DirectoryInfo dir in di.GetDirectories())
            {
                dir.Delete(true);
            }

            if (removeDir)
            {
                Directory.Delete(path);
            }
        }
        catch (Exception)
        {
            Logger.Error("Error at ClearDirectory - " + path);
        }
    }
}
