/*
 * Finds an application's executable by scanning uninstall-registry entries for one whose Publisher
 * and DisplayName start with given names, then appending a relative executable path to its
 * InstallLocation. Detect parses a "publisher;appName;exePath" argument. For HKEY_LOCAL_MACHINE
 * and then HKEY_CURRENT_USER it calls SearchForPossibleInstallLocation, which tries the Uninstall
 * key before its WOW6432Node counterpart. SearchInRegistry walks the subkeys and compares values
 * through CheckIfRegKeyContainsValue. Each found location is checked on disk, found executables
 * get an icon, and null is returned if none exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace TELVIRIX.Detection.Detectors;

internal class ProgramsAndFeaturesSearchDetector : BaseDetector
{
    public override bool DetectorVendorAvailable => true;
    private const string PublisherKeyName = "Publisher";
    private const string DisplayNameKeyName = "DisplayName";
    private const string InstallLocationKeyName = "InstallLocation";

    /// <summary>
    /// Matches every character that is not an ASCII letter, digit, space or hyphen. Both the
    /// argument and the stored value are stripped with it before they are compared.
    /// </summary>
    private readonly Regex _alphanumericRegex = new("[^a-zA-Z0-9 -]");
    private const string UninstallKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
    private const string UninstallKeyMixMode = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

    /// <summary>
    /// Order matters: a machine-wide match is listed before a per-user one, and each hive
    /// contributes at most one location.
    /// </summary>
    private readonly List<RegistryKey> _baseKeys = [ Registry.LocalMachine, Registry.CurrentUser ];

    public override DetectionResult? Detect(string args)
    {
        Common.Logger.Info("ProgramsAndFeaturesSearch detection started with " + args);
        
        var arg = ParseArg(args);
        if (string.IsNullOrWhiteSpace(arg.Publisher) || string.IsNullOrWhiteSpace(arg.AppName) || string.IsNullOrWhiteSpace(arg.ExePath))
        {
            Common.Logger.Warning("Invalid arguments");
            return null;
        }

        var possibleLocations = new List<string>();

        foreach (var baseKey in _baseKeys)
        {
            var val = SearchForPossibleInstallLocation(baseKey, arg.Publisher, arg.AppName);
            Common.Logger.Verbose($"Looking for app path in {baseKey}");
            if (!string.IsNullOrWhiteSpace(val))
            {
                possibleLocations.Add(val);
                Common.Logger.Verbose($"App path found and added ({val})");
            }
        }

        var output = new DetectionResult();
        foreach (var possibleLocation in possibleLocations)
        {
            // Double quotes are stripped from the stored location, so a quoted value such as
            // "C:\Games\X" wrapped in quotes still combines into a usable path.
            var fullPath = Path.Combine(possibleLocation.Replace("\"", string.Empty), arg.ExePath);
            // Both hives can point to the same folder; the duplicate is skipped before the disk is
            // checked.
            if (output.ExecutableLocations.Contains(fullPath))
            {
                continue;
            }
            
            Common.Logger.Info($"Checking executable ({fullPath})");
            if (File.Exists(fullPath))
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

        return output;
    }

    private string? SearchForPossibleInstallLocation(RegistryKey baseKey, string publisher, string appName)
    {
        Common.Logger.Verbose($"Determining correct key in registry for {baseKey}");
        // A match in the Uninstall key wins. WOW6432Node is searched only when that key is missing
        // or yields nothing.
        using (var uninstallKey = baseKey.OpenSubKey(UninstallKey))
        {
            var result = SearchInRegistry(uninstallKey, publisher, appName);
            if (result != null)
            {
                return result;
            }
        }

        using var mixModeKey = baseKey.OpenSubKey(UninstallKeyMixMode);
        return SearchInRegistry(mixModeKey, publisher, appName);
    }

    private string? SearchInRegistry(RegistryKey? parentKey, string publisher, string appName)
    {
        if (parentKey == null)
        {
            return null;
        }

        Common.Logger.Verbose($"Searching registry ({parentKey})");

        // Subkeys are visited in the order GetSubKeyNames returns them. The first one that passes
        // both checks and has an InstallLocation value ends the search.
        foreach (var subKey in parentKey.GetSubKeyNames())
        {
            using var key = parentKey.OpenSubKey(subKey);

            if (key == null)
            {
                continue;
            }
            
            var pubCompareRes = CheckIfRegKeyContainsValue(s =>
            {
                // Example: argument "Valve Corp." becomes "valve corp", and a stored "Valve
                // Corporation" becomes "valve corporation", which starts with it. An argument made
                // only of stripped characters becomes empty and matches every string Publisher.
                return s.ToLower().StartsWith(_alphanumericRegex.Replace(publisher.ToLower().Trim(), ""));
            }, key, PublisherKeyName);

            if (!pubCompareRes)
            {
                continue;
            }
            
            var nameCompareRes = CheckIfRegKeyContainsValue(s =>
            {
                return s.ToLower().StartsWith(_alphanumericRegex.Replace(appName.ToLower().Trim(), ""));
            }, key, DisplayNameKeyName);

            if (nameCompareRes && key.GetValue(InstallLocationKeyName) != null)
            {
                // A non-string InstallLocation becomes null here, and Detect then skips it as
                // blank.
                return key.GetValue(InstallLocationKeyName) as string;
            }
        }

        Common.Logger.Warning($"Install location not found ({parentKey})");
        return null;
    }

    private bool CheckIfRegKeyContainsValue(Func<string, bool> compareMethod, RegistryKey key, string valueName)
    {
        try
        {
            var val = key.GetValue(valueName);
            // A missing value or a non-string type, such as a DWORD, counts as no match.
            if (val is not string registryValue)
            {
                return false;
            }

            // The stored value is stripped and trimmed here but lowercased only inside
            // compareMethod.
            var nullSafe = _alphanumericRegex.Replace(registryValue, "").Trim();
            return compareMethod.Invoke(nullSafe);
        }
        catch (Exception e)
        {
            Common.Logger.Error("Unknown error in ProgramsAndFeaturesSearchDetector.CheckIfReqKeyContainsValue");
            Common.Logger.Error(e.Message);
            return false;
        }
    }

    private static ProgramsAndFeaturesSearchDetectorArgs ParseArg(string args)
    {
        Common.Logger.Verbose("Parsing arguments");

        var output = new ProgramsAndFeaturesSearchDetectorArgs();
        // At least three segments are needed, e.g. "Valve;Half-Life;hl.exe"; any extra segments
        // are ignored.
        if (!string.IsNullOrWhiteSpace(args) && args.Contains(';') && args.Split(';').Length > 2)
        {
            output.Publisher = args.Split(';')[0];
            // Invalid path characters in AppName or ExePath leave that field empty, which the
            // checks below turn into an exception.
            if (!Common.HasInvalidPathCharacters(args.Split(';')[1]))
            {
                output.AppName = args.Split(';')[1];
            }
            if (!Common.HasInvalidPathCharacters(args.Split(';')[2]))
            {
                output.ExePath = args.Split(';')[2];
            }
        }
        
        if (string.IsNullOrWhiteSpace(output.Publisher))
        {
            throw new Exceptions.InvalidDetectionArgsException("Invalid Publisher Value");
        }
        
        if (string.IsNullOrWhiteSpace(output.AppName))
        {
            throw new Exceptions.InvalidDetectionArgsException("Invalid AppName Value");
        }
        
        if (string.IsNullOrWhiteSpace(output.ExePath))
        {
            throw new Exceptions.InvalidDetectionArgsException("Invalid ExePath Value");
        }

        Common.Logger.Verbose("Arguments parsed");
        return output;
    }
}
