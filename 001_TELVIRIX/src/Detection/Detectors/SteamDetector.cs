/*
 * Locates an installed Steam game's executable by finding the Steam client folder, collecting
 * every library root, and searching each library's app manifest. The constructor resolves the
 * client folder, trying the registry first and then Program Files (x86)\Steam. It seeds the
 * library list with that folder plus the paths in steamapps\libraryfolders.vdf, and
 * DetectorVendorAvailable reports whether this worked. Detect parses "AppId;ExePath" and reads
 * appmanifest_<AppId>.acf in each distinct library to get the game folder under steamapps\common.
 * It gathers the matching executables, then attaches an icon and any cached 600x900 cover from the
 * client's appcache.
 */
using System.Text.RegularExpressions;
using TELVIRIX.Exceptions;
using Microsoft.Win32;

namespace TELVIRIX.Detection.Detectors;

internal class SteamDetector : BaseDetector
{
    /// <summary>
    /// Resolved Steam client folder; it stays null or blank when neither the registry nor the
    /// default folder holds Steam.exe.
    /// </summary>
    private readonly string? _steamPath;
    /// <summary>
    /// Library roots to search. It starts empty, so Detect stops early when Steam was not found.
    /// Otherwise it holds the client folder first, then the libraryfolders.vdf entries, possibly
    /// with duplicates.
    /// </summary>
    private readonly List<string> _steamLibraries = [];

    private const string SteamExe = "Steam.exe";
    private const string SteamAppsDir = "steamapps";
    private const string LibraryFoldersFileName = "libraryfolders.vdf";

    public override bool DetectorVendorAvailable { get; }

    public SteamDetector()
    {
        _steamPath = GetSteamPath();
        if (string.IsNullOrWhiteSpace(_steamPath))
        {
            Logger.Warning("Unable to detect Steam install location " + _steamPath);
            DetectorVendorAvailable = false;
            return;
        }

        Logger.Verbose("Steam install location found in " + _steamPath);
        // The client folder is itself a library, so it is searched even when libraryfolders.vdf is
        // missing or lists nothing.
        _steamLibraries = [_steamPath];
        _steamLibraries.AddRange(ReadLibraryFoldersFile(Path.Combine(_steamPath, SteamAppsDir)));
        DetectorVendorAvailable = true;
    }

    public override DetectionResult? Detect(string args)
    {
        Logger.Info("Steam detector detection started with " + args);
        var detectorArgs = ParseArgs(args);
        if (detectorArgs.AppId == null || string.IsNullOrWhiteSpace(detectorArgs.ExePath))
        {
            Logger.Warning("Invalid arguments");
            return null;
        }

        if (_steamLibraries.Count == 0)
        {
            Logger.Warning("No steam libraries locations found");
            return null;
        }

        var result = new DetectionResult();

        // Normalising with GetFullPath before Distinct means a library that appears twice, such as
        // the client folder also listed in libraryfolders.vdf, is searched only once.
        foreach (var libraryPath in _steamLibraries.Select(Path.GetFullPath).Distinct())
        {
            Logger.Verbose("Checking " + libraryPath);

            if (!Directory.Exists(Path.Combine(libraryPath, SteamAppsDir)))
            {
                continue;
            }

            // For AppId 123 in library D:\Lib this is D:\Lib\steamapps\appmanifest_123.acf; a
            // library without that manifest does not hold the game and is skipped.
            var appManifestFilePath = Path.Combine(libraryPath, SteamAppsDir, $"appmanifest_{detectorArgs.AppId}.acf");
            Logger.Verbose("Checking app manifest file " + appManifestFilePath);
            if (!File.Exists(appManifestFilePath))
            {
                Logger.Warning("Unable to find app manifest file (" + appManifestFilePath + ")");
                continue;
            }

            var installDir = ReadAppManifestFile(appManifestFilePath);
            if (installDir == null)
            {
                continue;
            }

            // The manifest's installdir names the folder under steamapps\common, e.g. installdir
            // "MyGame" gives D:\Lib\steamapps\common\MyGame.
            var gameInstallDirPath = Path.Combine(libraryPath, SteamAppsDir, "common", installDir);
            Logger.Verbose("Checking game install path " + gameInstallDirPath);
            if (!Directory.Exists(Path.Combine(gameInstallDirPath)))
            {
                Logger.Warning("Unable to find install directory (" + gameInstallDirPath + ")");
                continue;
            }

            var exePath = Path.Combine(gameInstallDirPath, detectorArgs.ExePath);
            Logger.Info("Checking executable (" + exePath + ")");
            // The Contains check keeps the same executable from being added twice; a duplicate
            // falls into the else branch and is logged as not found.
            if (File.Exists(exePath) && !result.ExecutableLocations.Contains(exePath))
            {
                result.ExecutableLocations.Add(exePath);
                Logger.Info("Executable found and added (" + exePath + ")");
            }
            else
            {
                Logger.Warning("Executable not found (" + exePath + ")");
            }
        }

        // The result is returned even when no library held the executable, with an empty
        // ExecutableLocations list.
        result.IconBitmap = GetIcon(result.ExecutableLocations);
        result.CoverImageLocation = GetSteamCoverPath(_steamPath, detectorArgs.AppId.Value);
        return result;
    }

    /// <summary>
    /// Expects "AppId;ExePath", e.g. "123;bin\game.exe", and ignores anything after the second
    /// semicolon. A non-numeric or zero AppId throws InvalidDetectionArgsException instead of
    /// returning a partial result. So does an ExePath that is blank or contains invalid path
    /// characters.
    /// </summary>
    private static SteamDetectorArgs ParseArgs(string? args)
    {
        Logger.Verbose("Parsing arguments");
        var result = new SteamDetectorArgs();

        if (!string.IsNullOrWhiteSpace(args) && args.Contains(';'))
        {
            // Contains(';') guarantees Split yields at least two parts, so argParts[1] always
            // exists.
            var argParts = args.Split(';');

            if (int.TryParse(argParts[0], out var appId))
            {
                result.AppId = appId;
            }

            if (!Common.HasInvalidPathCharacters(argParts[1]))
            {
                result.ExePath = argParts[1];
            }
        }

        if (result.AppId is null or 0)
        {
            throw new InvalidDetectionArgsException("Invalid Steam AppId Value");
        }

        if (string.IsNullOrWhiteSpace(result.ExePath))
        {
            throw new InvalidDetectionArgsException("Invalid ExePath Value");
        }

        Logger.Verbose("Arguments parsed");
        return result;
    }

    internal static string? GetSteamCoverPath(string? steamPath, int appId)
    {
        var steamLibraryCachePath = Path.Combine(steamPath!, "appcache", "librarycache");
        if (!Directory.Exists(steamLibraryCachePath))
        {
            return null;
        }

        // Verify we have a cover image cached
        var images = Directory.GetFiles(steamLibraryCachePath, $"{appId}_library_600x900.*");
        // For appId 123 this picks a file such as 123_library_600x900.jpg; if several extensions
        // exist, the first one GetFiles returns wins, and no match gives null.
        return images.FirstOrDefault();
    }

    internal static string? GetSteamPath()
    {
        // Higher priority for registry key as these replace the default install location
        // This happens if user installs Steam from a different source or simply changes install location with the steam mover integration
        var result = GetSteamPathFromRegistry();

        // if registry key didn't give us a path, check default install path
        if (string.IsNullOrWhiteSpace(result))
        {
            result = GetSteamPathFromDefaultInstallPath();
        }

        return result;
    }

    private static string? GetSteamPathFromRegistry()
    {
        var steamRegistryValue = GetSteamValueFromRegistry("InstallPath");
        Logger.Verbose("Looking for steam path in registry (" + steamRegistryValue + ")");
        // The registry value is accepted only if it names an existing folder that contains
        // Steam.exe, so a stale entry falls through to the default folder.
        if (!string.IsNullOrWhiteSpace(steamRegistryValue) && Directory.Exists(steamRegistryValue) &&
            File.Exists(Path.Combine(steamRegistryValue, SteamExe)))
        {
            Logger.Verbose("Steam path found in registry (" + steamRegistryValue + ")");
            return steamRegistryValue;
        }

        Logger.Verbose("Steam path not found in registry");
        return null;
    }

    private static string? GetSteamValueFromRegistry(string key)
    {
        try
        {
            // The key is disposed after reading. Any registry exception is logged and turned into
            // null, so GetSteamPath falls back to the default folder.
            using var steamRegistryKey = GetSteamMainKey();
            var result = steamRegistryKey?.GetValue(key);
            return result?.ToString();
        }
        catch (Exception e)
        {
            Logger.Error("Unknown error in GetSteamParameterFromRegistry");
            Logger.Error(e.Message);
            return null;
        }
    }

    private static RegistryKey? GetSteamMainKey()
    {
        // Check if we can find 64-bit registry key, this happens if using 64-bit version of Steam
        var result = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Valve\Steam");
        if (result != null)
        {
            return result;
        }

        // If not found, check for 32-bit registry key (WOW6432 not available on 32-bit machines), this happens if we are using 32-bit version of Steam
        result = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Valve\Steam");
        return result is null ? null : result;
    }

    private static IEnumerable<string> ReadLibraryFoldersFile(string steamappsPath)
    {
        // Matches entries like "path"  "D:\\Lib" and captures the text between the quotes exactly
        // as written in the file. The greedy (.+) runs to the last quote on that line.
        var regex = new Regex("\\\"path\"\\s*\\\"(.+)\\\"");
        var libraryFoldersFilePath = Path.Combine(steamappsPath, LibraryFoldersFileName);
        // A missing file adds no extra libraries rather than raising an error.
        if (!File.Exists(libraryFoldersFilePath))
        {
            return new List<string>();
        }

        var text = File.ReadAllText(libraryFoldersFilePath);
        var matches = regex.Matches(text);
		var result = new List<string>();
        foreach (Match match in matches)
        {
            result.Add(match.Groups[1].Value);
        }

        return result;
    }

    private static string? GetSteamPathFromDefaultInstallPath()
    {
        // Only Program Files (x86)\Steam is tried, and it counts only if Steam.exe is present
        // there.
        var steamDefaultInstallPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Steam");
        Logger.Verbose("Looking for steam directory in default location (" + steamDefaultInstallPath + ")");

        if (Directory.Exists(steamDefaultInstallPath) &&
            File.Exists(Path.Combine(steamDefaultInstallPath, SteamExe)))
        {
            return steamDefaultInstallPath;
        }


        Logger.Warning("Unable to find Steam install directory in default location");
        return null;
    }

    private static string? ReadAppManifestFile(string appManifestFilePath)
    {
        // "installdir" "<Dir name>"
        var regex = new Regex("\"installdir\"\\s+\"(.*?)\"");
        // The lazy (.*?) stops at the first closing quote, and only the first installdir entry is
        // used; a manifest without one makes Detect skip that library.
        var text = File.ReadAllText(appManifestFilePath);
        var match = regex.Match(text);
        if (!match.Success)
        {
            return null;
        }

        return match.Groups[1].Value;
    }
}
