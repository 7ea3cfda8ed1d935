/*
 * Finds a game's executable from the Epic Games Launcher's LauncherInstalled.dat, a JSON list of
 * installed titles under the common application data folder. The constructor locates that file
 * once; when the launcher directory is missing it leaves _gameEpicCacheFile null, which Detect
 * turns into a null result. Detect deserializes the list, matches AppName regardless of case,
 * joins the relative ExePath onto the entry's InstallLocation, and stops at the first existing
 * file. The registry helpers resolve the launcher's own binaries folder, and Detect does not call
 * them.
 */
using System;
using System.IO;
using System.Text.Json;
using TELVIRIX.Common;
using TELVIRIX.Exceptions;
using Microsoft.Win32;

namespace TELVIRIX.Detection.Detectors;

internal class EpicGamesDetector : BaseDetector
{
	private readonly string _gameEpicCacheFile;

	public override bool DetectorVendorAvailable { get; }

	public EpicGamesDetector()
	{
		string launcherCacheDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + System.IO.Path.DirectorySeparatorChar + "Epic" + System.IO.Path.DirectorySeparatorChar + "UnrealEngineLauncher";
		Logger.Verbose("Validating Epic Games Launcher cache directory (" + launcherCacheDirectory + ")");
		if (!Directory.Exists(launcherCacheDirectory))
		{
			Logger.Warning("Epic Games Launcher cache directory doesn't exist (" + launcherCacheDirectory + ")");
			DetectorVendorAvailable = false;
			// Returning early leaves _gameEpicCacheFile null. When only the .dat file is missing,
			// the path is still set, and the read in Detect then fails inside its try.
			return;
		}
		_gameEpicCacheFile = launcherCacheDirectory + System.IO.Path.DirectorySeparatorChar + "LauncherInstalled.dat";
		Logger.Verbose("Looking for Epic Games cache file (" + _gameEpicCacheFile + ")");
		if (!File.Exists(_gameEpicCacheFile))
		{
			Logger.Warning("Epic Games Launcher cache file doesn't exist");
			DetectorVendorAvailable = false;
		}
		else
		{
			DetectorVendorAvailable = true;
		}
	}

	public override DetectionResult? Detect(string args)
	{
		Logger.Info("Epic Games Launcher detection started with " + args);
		// ParseArgs runs before the cache file check, so malformed arguments throw even when the
		// launcher is absent.
		EpicGamesDetectorArgs epicGamesDetectorArgs = ParseArgs(args);
		if (string.IsNullOrEmpty(_gameEpicCacheFile))
		{
			Logger.Warning("Missing Epic Games Launcher cache file");
			return null;
		}
		if (string.IsNullOrWhiteSpace(epicGamesDetectorArgs.ExePath) || string.IsNullOrWhiteSpace(epicGamesDetectorArgs.AppName))
		{
			Logger.Warning("Invalid arguments");
			return null;
		}
		DetectionResult detectionResult = new DetectionResult();
		try
		{
			Logger.Verbose("Deserializing cache file");
			string json = File.ReadAllText(_gameEpicCacheFile);
			// System.Text.Json matches property names case-sensitively by default, so the keys
			// must read InstallationList, AppName and InstallLocation. A missing required member
			// makes deserialization throw into the catch below.
			EpicStoreInstallationList epicStoreInstallationList = JsonSerializer.Deserialize<EpicStoreInstallationList>(json);
			if (epicStoreInstallationList == null || epicStoreInstallationList.InstallationList.Count == 0)
			{
				Logger.Info("Epic Games cache file is empty");
				return null;
			}
			foreach (EpicStoreTitleDescription installation in epicStoreInstallationList.InstallationList)
			{
				Logger.Verbose(installation.AppName + " found in cache file");
				// The comparison ignores letter case, so an argument of "abc" selects an entry
				// whose AppName is "ABC".
				if (!installation.AppName.ToLower().Equals(epicGamesDetectorArgs.AppName.ToLower()))
				{
					continue;
				}
				Logger.Verbose(installation.AppName + " install directory found in " + installation.InstallLocation);
				string executablePath = System.IO.Path.Combine(installation.InstallLocation, epicGamesDetectorArgs.ExePath);
				Logger.Verbose("Checking executable (" + executablePath + ")");
				if (File.Exists(executablePath) && !detectionResult.ExecutableLocations.Contains(executablePath))
				{
					// The stored path is normalized by GetFullPath, and the break keeps at most
					// one location per call.
					detectionResult.ExecutableLocations.Add(System.IO.Path.GetFullPath(executablePath));
					Logger.Info("Executable found and added (" + executablePath + ")");
					break;
				}
				Logger.Warning("Executable not found (" + executablePath + ")");
			}
		}
		catch (Exception ex)
		{
			// Any failure, such as an unreadable file or malformed JSON, abandons the whole
			// detection with null instead of skipping one entry.
			Logger.Error("Unknown error in EpicGamesDetector.Detect");
			Logger.Error(ex.Message);
			return null;
		}
		if (detectionResult.ExecutableLocations.Count == 0)
		{
			return null;
		}
		detectionResult.IconBitmap = GetIcon(detectionResult.ExecutableLocations);
		return detectionResult;
	}

	private static EpicGamesDetectorArgs ParseArgs(string args)
	{
		Logger.Verbose("Parsing arguments");
		EpicGamesDetectorArgs result = default(EpicGamesDetectorArgs);
		// Uses the same "AppName;ExePath" format as EAAppDetector: segments after the second are
		// ignored, and an ExePath with invalid path characters stays null so the throw below
		// fires.
		if (!string.IsNullOrWhiteSpace(args) && args.Contains(';'))
		{
			result.AppName = args.Split(';')[0];
			if (!Common.HasInvalidPathCharacters(args.Split(';')[1]))
			{
				result.ExePath = args.Split(';')[1];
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
		Logger.Info("Arguments parsed");
		return result;
	}

	internal static string? GetEpicPathFromRegistry()
	{
		Logger.Verbose("Looking for Epic Games Launcher in registry");
		string epicValueFromRegistry = GetEpicValueFromRegistry("INSTALLDIR");
		if (string.IsNullOrWhiteSpace(epicValueFromRegistry))
		{
			Logger.Verbose("Epic Games Launcher not found in registry");
			return null;
		}
		// Tries the 64-bit launcher binaries folder first, then the 32-bit one, and returns
		// whichever holds EpicGamesLauncher.exe.
		string launcherBinariesPath = System.IO.Path.Combine(epicValueFromRegistry, "Launcher", "Engine", "Binaries", "Win64");
		if (CheckForEpicExecutable(launcherBinariesPath))
		{
			return launcherBinariesPath;
		}
		launcherBinariesPath = System.IO.Path.Combine(epicValueFromRegistry, "Launcher", "Engine", "Binaries", "Win32");
		if (CheckForEpicExecutable(launcherBinariesPath))
		{
			return launcherBinariesPath;
		}
		Logger.Verbose("Epic Games Launcher not found in registry");
		return null;
	}

	private static bool CheckForEpicExecutable(string? epicPathFromRegistry)
	{
		if (string.IsNullOrWhiteSpace(epicPathFromRegistry) || !Directory.Exists(epicPathFromRegistry) || !File.Exists(System.IO.Path.Combine(epicPathFromRegistry, "EpicGamesLauncher.exe")))
		{
			return false;
		}
		Logger.Verbose("Epic Games Launcher path found in registry (" + epicPathFromRegistry + ")");
		return true;
	}

	private static string? GetEpicValueFromRegistry(string key)
	{
		// The WOW6432Node key is read before the native one, and the first non-null value wins; an
		// absent key just moves on to the next name.
		string[] registryKeyNames = new string[2] { "SOFTWARE\\WOW6432Node\\EpicGames\\Unreal Engine", "SOFTWARE\\EpicGames\\Unreal Engine" };
		try
		{
			foreach (string name in registryKeyNames)
			{
				using RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(name);
				object value = registryKey?.GetValue(key);
				if (value != null)
				{
					return value.ToString();
				}
			}
			return null;
		}
		catch (Exception ex)
		{
			Logger.Error("Unknown error in GetEpicParameterFromRegistry");
			Logger.Error(ex.Message);
			return null;
		}
	}
}
