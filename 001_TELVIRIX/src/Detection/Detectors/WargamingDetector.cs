/*
 * Finds a game installed through Wargaming Game Center by reading a per-application file under
 * ProgramData\Wargaming.net\GameCenter\apps. The constructor marks the vendor available when that
 * folder exists. Detect parses "AppName;ExeRelativePath" and takes the first file in
 * apps\<AppName>, reading its trimmed text as the game's install folder. It returns the full path
 * of the executable under that folder with an icon, or null on any missing piece or exception.
 */
using TELVIRIX.Exceptions;

namespace TELVIRIX.Detection.Detectors;

internal class WargamingDetector : BaseDetector
{
    private readonly string? _wargamingPath;

    public override bool DetectorVendorAvailable { get; }

    public WargamingDetector()
    {
        // Path.Combine with these fixed parts always gives a non-blank path, so availability
        // depends only on whether the folder exists.
        _wargamingPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Wargaming.net", "GameCenter", "apps");

        if (string.IsNullOrWhiteSpace(_wargamingPath) || !Directory.Exists(_wargamingPath))
        {
            Logger.Warning("Wargaming is not installed");
            DetectorVendorAvailable = false;
            return;
        }

        Logger.Verbose("Wargaming install location found in " + _wargamingPath);
        DetectorVendorAvailable = true;
    }

    public override DetectionResult? Detect(string args)
    {
        Logger.Info("Wargaming detection started with " + args);
        var detectorArgs = ParseArgs(args);
        if (string.IsNullOrWhiteSpace(detectorArgs.AppName) || string.IsNullOrWhiteSpace(detectorArgs.ExePath))
        {
            Logger.Warning("Invalid arguments");
            return null;
        }

        var result = new DetectionResult();

        try
        {
            // For AppName "title" this is ...\GameCenter\apps\title, the folder whose first file
            // holds the install location.
            var cacheLocation = Path.Combine(_wargamingPath!, detectorArgs.AppName);
            Logger.Verbose("Validating Wargaming cache file directory (" + cacheLocation + ")");
            if (!Directory.Exists(cacheLocation))
            {
                Logger.Warning("Wargaming cache directory for " + detectorArgs.AppName + " doesn't exist");
                return null;
            }

            if (Directory.GetFiles(cacheLocation).Length < 1)
            {
                Logger.Warning("Couldn't find Wargaming cache files for " + detectorArgs.AppName);
                return null;
            }

            // Only the first file is read. Directory.GetFiles does not guarantee an order, so with
            // several files the one used can vary.
            var cacheUsed = Directory.GetFiles(cacheLocation)[0];
            if (!File.Exists(cacheUsed))
            {
                Logger.Warning($"Cache file for {detectorArgs.AppName} doesn't exist ({cacheUsed})");
                return null;
            }

            Logger.Verbose("Reading cache file (" + cacheUsed + ")");
            // The whole file, trimmed, is taken as the install folder, e.g. contents
            // "D:\Games\Title" followed by a line break become D:\Games\Title.
            var gameInstallPath = File.ReadAllText(cacheUsed).Trim();
            if (string.IsNullOrWhiteSpace(gameInstallPath))
            {
                Logger.Warning("Wargaming cache file is empty");
                return null;
            }


            var exePath = Path.Combine(gameInstallPath, detectorArgs.ExePath);

            Logger.Info("Checking executable (" + exePath + ")");
            if (File.Exists(exePath))
            {
                // GetFullPath normalises the stored path, so a relative install path from the file
                // resolves against the current directory.
                result.ExecutableLocations.Add(Path.GetFullPath(exePath));
                Logger.Info("Executable found and added (" + exePath + ")");
            }
            else
            {
                Logger.Warning("Executable not found (" + exePath + ")");
            }
        }
        catch (Exception e)
        {
            Logger.Error("Unknown error in WargamingDetector.Detect");
            Logger.Error(e.Message);
            return null;
        }

        if (result.ExecutableLocations.Count == 0)
        {
            return null;
        }

        result.IconBitmap = GetIcon(result.ExecutableLocations);
        return result;
    }

    // Used for args parsing and validation
    // Arg Format: "AppName;ExeRelativePath"
    private static WargamingDetectorArgs ParseArgs(string? args)
    {
        Logger.Verbose("Parsing arguments");
        var result = new WargamingDetectorArgs();

        if (!string.IsNullOrWhiteSpace(args) && args.Contains(";"))
        {
            // Contains(";") guarantees at least two parts, so argParts[1] always exists. An
            // ExePath with invalid path characters stays unset and throws below.
            var argParts = args.Split(';');
            result.AppName = argParts[0];
            if (!Common.HasInvalidPathCharacters(argParts[1]))
            {
                result.ExePath = argParts[1];
            }
        }

        if (string.IsNullOrWhiteSpace(result.AppName))
        {
            throw new InvalidDetectionArgsException("Invalid AppName Value");
        }

        if (string.IsNullOrWhiteSpace(result.ExePath))
        {
            throw new InvalidDetectionArgsException("Invalid ExePath Value");
        }

        Logger.Verbose("Arguments parsed");
        return result;
    }
}
