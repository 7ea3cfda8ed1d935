/*
 * Handles MSI packages for the installer version lookup. A path is claimed only when its extension
 * equals Constants.MsiExtension, ignoring case. The version text comes from the injected IMsiApi,
 * and IVersionParser then converts it. Errors are logged and return null.
 */
using System;
using System.IO;
using Installer.Core.Services.GeneralHelpers.TextHelpers.VersionParser;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.MsiApi;

namespace Installer.Core.Services.Collectors.AppsCollector.AppInstallerVersionCollector.Collectors;

public class MsiInstallerVersionCollector : IVersionCollector
{
    private readonly IVersionParser _versionParser;
    private readonly IMsiApi _msiApi;

    public MsiInstallerVersionCollector(IVersionParser versionParser, IMsiApi msiApi)
    {
        _versionParser = versionParser;
        _msiApi = msiApi;
    }

    public bool DoesCollectorSupportFile(string filePath)
    {
        // Only the final extension counts, compared ignoring case; a path without an extension
        // gives an empty string from GetExtension.
        return string.Equals(Path.GetExtension(filePath), Constants.MsiExtension, StringComparison.OrdinalIgnoreCase);
    }

    public Version? Collect(string filePath)
    {
        try
        {
            string? versionText = _msiApi.GetVersionInfo(filePath);
            return _versionParser.ParseVersion(versionText);
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, $"Something went wrong while getting current version of the MSI package. File name = \"{filePath ?? "NULL"}\".");
        }

        return default;
    }
}
