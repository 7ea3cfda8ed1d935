/*
 * Locates a game installed through Ubisoft Connect by reading the launcher's registry data under
 * HKLM. The constructor marks the vendor available only when two things hold. The launcher's
 * InstallDir must point at a folder containing UbisoftConnect.exe or Uplay.exe, and the Launcher
 * key must open; that key is then kept for Detect. Detect parses "RegistryAppId;ExeRelativePath"
 * and reads Installs\<RegistryAppId>\InstallDir from the key. It returns the executable under that
 * folder with an icon, or null when any step fails.
 */
using Microsoft.Win32;

namespace TELVIRIX.Detection.Detectors;

internal class UbisoftConnectDetector : BaseDetector
{
    /// <summary>
    /// Opened once in the constructor and held for the detector's lifetime, so each Detect call can
    /// open its Installs subkey. It is null when neither the WOW6432Node key nor the native
    /// Launcher key exists.
    /// </summary>
    private readonly RegistryKey? _ubisoftConnectRegistryKey;

    public override bool DetectorVendorAvailable { get; }

    public UbisoftConnectDetector()
    {
        var installPath = GetUbisoftConnectPathFromRegistry();
        // The main key is looked up twice: the path check above reads its own copy, and this copy
        // is the one kept.
        _ubisoftConnectRegistryKey = GetUbisoftConnectMainKey();
        if (string.IsNullOrWhiteSpace(installPath) || _ubisoftConnectRegistryKey == null)
        {
            Logger.Warning("Ubisoft Connect installation doesn't exist");
            DetectorVendorAvailable = false;
            return;
        }

        Logger.Verbose("UbisoftConnect install location found in " + installPath);
        DetectorVendorAvailable = true;
    }

    public override DetectionResult? Detect(string args)
    {
        Logger.Info("UbisoftConnect detector detection started with " + args);
        var detectorArgs = ParseArgs(args);
        if (string.IsNullOrWhiteSpace(detectorArgs.ExePath) || string.IsNullOrWhiteSpace(detectorArgs.RegistryAppId))
        {
            Logger.Warning("Invalid arguments");
            return null;
        }

        if (_ubisoftConnectRegistryKey == null)
        {
            Logger.Warning("UbisoftConnect registry key not found");
            return null;
        }

        // These subkeys are disposed at the end of Detect, while the shared main key stays open
        // for later calls. A missing Installs or game key leaves gameInstallLocation null through
        // the ?. chain.
        using var installsKey = _ubisoftConnectRegistryKey.OpenSubKey("Installs");
        using var gameKey = installsKey?.OpenSubKey(detectorArgs.RegistryAppId);
        // The as cast turns a non-string registry value, such as a DWORD, into null, which the
        // blank check below rejects.
        var gameInstallLocation = gameKey?.GetValue("InstallDir") as string;

        Logger.Verbose("Validating game installation path (" + gameInstallLocation + ")");
        if (string.IsNullOrWhiteSpace(gameInstallLocation))
        {
            Logger.Warning("Unable to find game install location in registry");
            return null;
        }

        if (!Directory.Exists(gameInstallLocation))
        {
            Logger.Warning("Game directory doesn't exist");
            return null;
        }

        //If found in registry, lets validate it exists
        var executablePath = Path.Combine(gameInstallLocation, detectorArgs.ExePath);

        Logger.Info("Checking executable (" + executablePath + ")");
        var result = new DetectionResult();
        if (File.Exists(executablePath))
        {
            result.ExecutableLocations.Add(executablePath);
            Logger.Info("Executable found and added (" + executablePath + ")");
        }

        // if we don't have executable locations, this payload won't validate anyways
        if (result.ExecutableLocations.Count == 0)
        {
            return null;
        }

        result.IconBitmap = GetIcon(result.ExecutableLocations);
        return result;
    }

    internal static string? GetUbisoftConnectPathFromRegistry()
    {
        var ubisoftConnectRegistryValue = GetUbisoftConnectValueFromRegistry("InstallDir");

        Logger.Verbose("Looking for UbisoftConnect path in registry (" + ubisoftConnectRegistryValue + ")");
        // Either launcher executable name is accepted as proof that the folder really holds the
        // launcher.
        if (!string.IsNullOrWhiteSpace(ubisoftConnectRegistryValue) && Directory.Exists(ubisoftConnectRegistryValue) &&
            (File.Exists(Path.Combine(ubisoftConnectRegistryValue, "UbisoftConnect.exe")) || File.Exists(Path.Combine(ubisoftConnectRegistryValue, "Uplay.exe"))))
        {
            Logger.Verbose("UbisoftConnect path found in registry (" + ubisoftConnectRegistryValue + ")");
            return ubisoftConnectRegistryValue;
        }

        Logger.Verbose("UbisoftConnect path not found in registry");
        return null;
    }

    internal static string? GetUbisoftConnectValueFromRegistry(string key)
    {
        try
        {
            // Any registry exception is swallowed and reported as null, so the constructor treats
            // the launcher as absent.
            var ubisoftConnectRegistryKey = GetUbisoftConnectMainKey();
            var result = ubisoftConnectRegistryKey?.GetValue(key);
            return result?.ToString();
        }
        catch (Exception)
        {
            return null;
        }
    }

    // Used to get the Ubisoft registry key if it exists, otherwise null
    internal static RegistryKey? GetUbisoftConnectMainKey()
    {
        // Check if we can find ubisoft registry key by running in 32-bit mode
        var result = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Ubisoft\Launcher");
        if (result != null)
        {
            return result;
        }

        // If not found, check if we can find ubisoft registry key by running in 64-bit mode
        result = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Ubisoft\Launcher");
        return result is null ? null : result;
    }

    // Used for args parsing and validation
    // Arg Format: "RegistryAppId;ExeRelativePath"
    private static UbisoftConnectDetectorArgs ParseArgs(string? args)
    {
        Logger.Verbose("Parsing arguments");
        var result = new UbisoftConnectDetectorArgs();

        if (!string.IsNullOrWhiteSpace(args) && args.Contains(';'))
        {
            // Contains(';') ensures at least two parts, and anything after the second is ignored.
            // An ExePath with invalid path characters is left unset and so throws below.
            var argParts = args.Split(';');
            result.RegistryAppId = argParts[0];
            if (!Common.HasInvalidPathCharacters(argParts[1]))
            {
                result.ExePath = argParts[1];
            }
        }

        if (string.IsNullOrWhiteSpace(result.RegistryAppId))
        {
            throw new Exceptions.InvalidDetectionArgsException("Invalid RegistryAppId Value");
        }

        if (string.IsNullOrWhiteSpace(result.ExePath))
        {
            throw new Exceptions.InvalidDetectionArgsException("Invalid ExePath Value");
        }

        Logger.Verbose("Arguments parsed");
        return result;
    }
}
