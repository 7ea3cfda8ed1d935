/*
 * Reads an installer version from a file's Win32 version resource: FileVersionInfo supplies the
 * ProductVersion text, and the injected IVersionParser turns it into a Version. A null or empty
 * path returns null without logging. Any failure while reading or parsing is logged and also
 * yields null.
 */
using System;
using System.Diagnostics;
using Installer.Core.Services.GeneralHelpers.TextHelpers.VersionParser;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Collectors.AppsCollector.AppInstallerVersionCollector.Collectors;

public class GeneralFileVersionCollector : IGeneralFileVersionCollector
{
    private readonly IVersionParser _versionParser;
    public GeneralFileVersionCollector(IVersionParser versionParser)
    {
        _versionParser = versionParser ?? throw new ArgumentNullException(nameof(versionParser));
    }

    public Version? Collect(string filePath)
    {
        try
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return default;
            }

            var myFileVersionInfo = FileVersionInfo.GetVersionInfo(filePath);
            // ProductVersion rather than FileVersion is the source, and the parser receives it
            // as-is, possibly null.
            return _versionParser.ParseVersion(myFileVersionInfo.ProductVersion);
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, $"Something went wrong while getting current version of the extras component. File name = \"{filePath ?? "NULL"}\".");
        }

        return default;
    }
}
