/*
 * Finds an application's executable by reading the InstallLocation value of one named
 * uninstall-registry entry under HKEY_LOCAL_MACHINE and appending a relative executable path to
 * it. Detect parses a "key;exePath" argument, asks GetInstallLocation for the folder and checks
 * the combined path on disk. If the file exists, the result gets an icon. For entries named like
 * "Steam App <id>" it also gets a cover image path obtained through SteamDetector. Null is
 * returned when no executable is found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace TELVIRIX.Detection.Detectors;

internal class ProgramsAndFeaturesDetector : BaseDetector
{
    public override bool DetectorVendorAvailable => true;

    private const string UninstallKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
    private const string UninstallKey64 = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

    public override DetectionResult? Detect(string args)
    {
        Common.Logger.Info("ProgramsAndFeatures detection started with " + args);
        
        // ParseArg throws InvalidDetectionArgsException on a malformed argument, and Detect does
        // not catch it, so the exception reaches the caller.
        var arg = ParseArg(args);
        if (string.IsNullOrWhiteSpace(arg.Key) || string.IsNullOrWhiteSpace(arg.ExePath))
        {
            Common.Logger.Warning("Invalid arguments");
            return null;
        }

        var possibleLocations = new List<string>();

        // GetInstallLocation returns at most one folder, so the list below holds zero or one
        // entry.
        var location = GetInstallLocation(arg.Key);
        if (!string.IsNullOrWhiteSpace(location))
        {
            possibleLocations.Add(location);
            Common.Logger.Info($"Install location {location} found and added");
        }

        var output = new DetectionResult();
        foreach (var possibleLocation in possibleLocations)
        {
            // If ExePath is rooted, Path.Combine returns it unchanged and the install location
            // plays no part.
            var fullPath = Path.Combine(possibleLocation, arg.ExePath);

            Common.Logger.Info($"Checking executable ({fullPath})");
            if (File.Exists(fullPath) && !output.ExecutableLocations.Contains(fullPath))
            {
                output.ExecutableLocations.Add(fullPath);
                Common.Logger.Info($"Executable found and added ({fullPath})");
            }
            else
            {
                Common.Logger.Warning($"Executable not found ({fullPath})");
            }
        }
        
        if (output.ExecutableLocations.Count == 0)
        {
            return null;
        }

        output.IconBitmap = GetIcon(output.ExecutableLocations);
        // Only keys containing "Steam App" followed by digits can yield a cover; for every other
        // key this stays null.
        output.CoverImageLocation = GetCoverPath(arg.Key);

        return output;
    }

    private static string? GetCoverPath(string key)
    {
        if (!key.Contains("Steam App"))
        {
            return null;
        }

        // Example: key "Steam App 440" captures "440" and gives steamId 440. A digit run too large
        // for int fails TryParse and yields null.
        var reg = new Regex(@"Steam App (\d+)");
        var match = reg.Match(key);

        if (!match.Success || !int.TryParse(match.Groups[1].Value, out var steamId))
        {
            return null;
        }

        var steamPath = SteamDetector.GetSteamPath();
        return !string.IsNullOrWhiteSpace(steamPath) ? SteamDetector.GetSteamCoverPath(steamPath, steamId) : null;
    }

    private static string? GetInstallLocation(string keyToFind)
    {
        Common.Logger.Verbose($"Getting install location for {keyToFind}");

        try
        {
            using var regKey = Registry.LocalMachine.OpenSubKey(UninstallKey);

            Common.Logger.Verbose($"Looking in: {regKey}");

            // If the entry exists here, its InstallLocation is returned even when that value is
            // missing (null). The WOW6432Node path is tried only when the subkey itself is absent.
            using var key = regKey?.OpenSubKey(keyToFind);

            if (key != null)
            {
                return key.GetValue("InstallLocation")?.ToString();
            }

            using var regKey64 = Registry.LocalMachine.OpenSubKey(UninstallKey64);
            Common.Logger.Verbose($"Key not found, looking in: {regKey64}");

            using var key64 = regKey64?.OpenSubKey(keyToFind);

            if (key64 != null)
            {
                return key64.GetValue("InstallLocation")?.ToString();
            }

            Common.Logger.Warning("Unable to find key");

            return null;
        }
        catch (Exception e)
        {
            Common.Logger.Error("Unknown error in ProgramsAndFeaturesDetector.GetInstallLocation");
            Common.Logger.Error(e.Message);
            return null;
        }
    }

    private static ProgramsAndFeaturesDetectorArgs ParseArg(string args)
    {
        Common.Logger.Verbose("Parsing arguments");

        var output = new ProgramsAndFeaturesDetectorArgs();
        if (!string.IsNullOrWhiteSpace(args) && args.Contains(';'))
        {
            // Example: "Steam App 440;bin\game.exe" gives Key "Steam App 440" and ExePath
            // "bin\game.exe"; any segments after the second are ignored.
            output.Key = args.Split(';')[0];
            // A path with invalid characters leaves ExePath unset, so the check below throws.
            if (!Common.HasInvalidPathCharacters(args.Split(';')[1]))
            {
                output.ExePath = args.Split(';')[1];
            }
        }
        
        if (string.IsNullOrWhiteSpace(output.Key))
        {
            throw new Exceptions.InvalidDetectionArgsException("Invalid Key Value");
        }
        
        if (string.IsNullOrWhiteSpace(output.ExePath))
        {
            throw new Exceptions.InvalidDetectionArgsException("Invalid ExePath Value");
        }

        Common.Logger.Verbose("Arguments parsed");
        return output;
    }
}
