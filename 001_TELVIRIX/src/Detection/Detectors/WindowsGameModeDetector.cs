/*
 * Finds a game's executable through Windows Game Mode registry data. Each child key under the
 * current user's GameConfigStore whose GameDVR_GameGUID equals the argument string contributes its
 * MatchedExeFullPath, provided the file exists. Duplicate paths are added once, and no match
 * yields null. Otherwise the result carries the found paths and an IconBitmap from the inherited
 * GetIcon.
 */
using TELVIRIX.Common;
using TELVIRIX.Exceptions;
using Microsoft.Win32;

namespace TELVIRIX.Detection.Detectors;

internal class WindowsGameModeDetector : BaseDetector
{
    /// <summary>
    /// Availability is reported unconditionally; the registry lookup happens inside Detect.
    /// </summary>
    public override bool DetectorVendorAvailable => true;
    
    /// <summary>
    /// Detects games based on GUID that is stored in reg under HKCU/System/GameConfigStore/Children/0000000<BR></BR>
    /// key GameDVR_GameGUID and MatchedExeFullPath needs to exist<BR></BR>
    /// key MatchedExeFullPath contains the executable path<BR></BR>
    /// </summary>
    /// <param name="args">DetectorGameModeArgs</param>
    public override DetectionResult? Detect(string args)
    {
        Logger.Info("WindowsGameMode detection started with " + args);
        // ParseArgs throws InvalidDetectionArgsException when args is null or whitespace, and the
        // exception is not caught here.
        WindowsGameModeDetectorArgs parsedArgs = ParseArgs(args);
        if (string.IsNullOrWhiteSpace(parsedArgs.GameGuid))
        {
            Logger.Warning("Invalid arguments");
            return null;
        }
        
        using RegistryKey? baseRegKey = Registry.CurrentUser.OpenSubKey(@"System\GameConfigStore\Children\");
        // With no GameConfigStore key under the current user there is nothing to search, so null
        // is returned.
        if (baseRegKey == null)
        {
            Logger.Warning("GameConfigStore not found");
            return null;
        }

        DetectionResult detectionResult = new DetectionResult();
        foreach (string subKeyName in baseRegKey.GetSubKeyNames())
        {
            Logger.Verbose("Checking entry " + subKeyName);
            using RegistryKey? key = baseRegKey.OpenSubKey(subKeyName);
            string? regGuid = key?.GetValue("GameDVR_GameGUID")?.ToString();
            // String equality here is ordinal and case-sensitive, so the GUID must match the
            // stored text exactly. A key without the value yields null and never matches.
            if (parsedArgs.GameGuid == regGuid)
            {
                Logger.Verbose($"Game with GUID {parsedArgs.GameGuid} found in {subKeyName}, getting exe path");
                string? path = key?.GetValue("MatchedExeFullPath")?.ToString();

                if (path != null)
                {
                    // Several keys can point to the same executable, so checking before adding
                    // keeps each path once. Example: two keys with the GUID and the same path give
                    // one entry.
                    if (!detectionResult.ExecutableLocations.Contains(path))
                    {
                        Logger.Info("Checking executable (" + path + ")");
                        // Only paths that exist on disk are kept, so a stale registry entry does
                        // not count as a detection.
                        if (File.Exists(path))
                        {
                            detectionResult.ExecutableLocations.Add(path);
                            Logger.Info("Executable found and added (" + path + ")");
                        }
                        else
                        {
                            Logger.Warning("Executable not found (" + path + ")");
                        }
                    }
                }
                else
                {
                    Logger.Warning("No executable in registry key " + subKeyName + " for GUID: " + parsedArgs.GameGuid);
                }
            }
        }

        // With no existing executable there is no detection, and null is returned instead of an
        // empty result.
        if (detectionResult.ExecutableLocations.Count == 0)
        {
            return null;
        }

        detectionResult.IconBitmap = GetIcon(detectionResult.ExecutableLocations);
        return detectionResult;
    }

    /// <summary>
    /// The whole argument string, untrimmed, is taken as the GUID.
    /// </summary>
    private static WindowsGameModeDetectorArgs ParseArgs(string args)
    {
        Logger.Verbose("Parsing arguments");
        WindowsGameModeDetectorArgs win10ModeDetectorArgs;
        win10ModeDetectorArgs = new WindowsGameModeDetectorArgs();
        if (!string.IsNullOrWhiteSpace(args))
        {
            win10ModeDetectorArgs.GameGuid = args;
        }
        if (string.IsNullOrWhiteSpace(win10ModeDetectorArgs.GameGuid))
        {
            throw new InvalidDetectionArgsException("Invalid GameGUID Value");
        }
        Logger.Verbose("Arguments parsed");
        return win10ModeDetectorArgs;
    }
    
}
