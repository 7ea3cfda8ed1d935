/*
 * Reads a file's version resource and parses its file version into a Version, or null.
 */
using System;
using System.Diagnostics;

namespace Installer.Core.Services.GeneralHelpers.FileHelpers.FileWrappers
{
    public class FileWrappers : IFileWrappers
    {
        public Version GetFileVersion(string filePath)
        {
            // A missing or non-numeric FileVersion string makes TryParse fail, so null is
            // returned.
            return !Version.TryParse(FileVersionInfo.GetVersionInfo(filePath).FileVersion, out Version version) ? null : version;
        }
    }
}
