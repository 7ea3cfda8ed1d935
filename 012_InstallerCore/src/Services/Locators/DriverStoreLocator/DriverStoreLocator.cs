/*
 * Builds the DriverStore path from the root of the drive holding the system folder plus a fixed
 * relative path, and throws InvalidOperationException when no root is found or the directory does
 * not exist.
 */
using System;
using System.IO;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Locators.DriverStoreLocator
{
    public class DriverStoreLocator : IDriverStoreLocator
    {
        /// <summary>
        /// Virtual, so a subclass can supply a different directory; unlike the extras lookups, this
        /// one throws rather than returning null.
        /// </summary>
        public virtual DirectoryInfo LocateDriverStoreDirectory()
        {
            DirectoryInfo drvDir = new(GetDriverStorePath());
            ThrowExceptionWhenDirectoryDoesNotExist(drvDir);
            return drvDir;
        }

        private static string GetDriverStorePath()
        {
            return Path.Combine(GetSystemHardDriverPath(), Constants.DriverStorePathWithoutSystemDirectory);
        }

        private static string GetSystemHardDriverPath()
        {
            // E.g. a system folder of C:\Windows\System32 gives the root C:\.
            string systemDiskPath = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            if (systemDiskPath == null)
            {
                throw new InvalidOperationException("An error occurred while getting the system disk name.");
            }

            return systemDiskPath;
        }

        private static void ThrowExceptionWhenDirectoryDoesNotExist(DirectoryInfo directory)
        {
            if (!directory.Exists)
            {
                throw new InvalidOperationException($"No correct path to DriverStore. Path = \"{directory}\".");
            }
        }
    }
}
