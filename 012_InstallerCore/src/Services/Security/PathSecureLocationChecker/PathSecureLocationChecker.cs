/*
 * Decides whether the directory that holds a file path is an accepted place to run from. It
 * resolves the path to a full directory and accepts it if it lies in a fixed Program Files
 * subfolder or in a temp folder. It then rejects the directory if it lies under, or equals, one of
 * the special folders listed in Constants, and accepts everything else. Empty input, a root path
 * with no parent directory, or any exception gives false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Security.PathSecureLocationChecker;

public class PathSecureLocationChecker : IPathSecureLocationChecker
{
    private static string IntelProgramFilesLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Intel");

    public bool IsSafeLocation(string? path)
    {
        try
        {
            if (string.IsNullOrEmpty(path))
                return false;

            var directoryPath = Path.GetDirectoryName(Path.GetFullPath(path));
            
            if (directoryPath is null)
                return false;

            if (IsSameOrSubDirectory(directoryPath, IntelProgramFilesLocation))
                return true;

            var tempEnvironmentLocation = Environment.GetEnvironmentVariable("TEMP") ?? Environment.GetEnvironmentVariable("TMP");
            // The allow rules run before the deny rules, so a directory inside a temp folder is
            // accepted even if it also lies under a listed special folder.
            if (tempEnvironmentLocation != null && IsSameOrSubDirectory(directoryPath, tempEnvironmentLocation))
                return true;

            var tempEnvironmentLocation2 = Path.GetTempPath();
            if (tempEnvironmentLocation2 != null && IsSameOrSubDirectory(directoryPath, tempEnvironmentLocation2))
                return true;

            // A special folder this system lacks (Windows, System... on Linux) comes back empty, and
            // every path starts with "": those folders are skipped; on Windows none is empty.
            if (Constants.UnsafeSpecialFoldersWithSubFolders.Select(Environment.GetFolderPath).Any(f => f.Length > 0 && directoryPath.StartsWith(f, StringComparison.OrdinalIgnoreCase)))
                return false;

            if (Constants.UnsafeSpecialFolders.Any(f =>directoryPath.Equals(Environment.GetFolderPath(f),StringComparison.OrdinalIgnoreCase)))
                return false;

            return true;
        }
        catch (Exception exception)
        {
            Logger.Exception(exception,"Something went while checking if path is in safe location.");
        }

        return false;
    }

    private static bool IsSameOrSubDirectory(string directoryPath, string basePath)
    {
        if (string.IsNullOrEmpty(basePath))
            return false;

        // The base is made full and its trailing separator removed before comparing, so both
        // C:\Temp\ and C:\Temp match the directory C:\Temp.
        var baseFullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(basePath));
        if (directoryPath.Equals(baseFullPath, StringComparison.OrdinalIgnoreCase))
            return true;

        // The separator is appended so that C:\Temp\a matches but C:\Temp2 does not.
        var basePrefix = Path.EndsInDirectorySeparator(baseFullPath)
            ? baseFullPath
            : baseFullPath + Path.DirectorySeparatorChar;
        return directoryPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase);
    }
}
