/*
 * Finds a game's executable through the EA app's per-title cache. The constructor fixes a cache
 * root once: the directory of the Origin ClientPath registry value, or else Origin\LocalContent
 * under the common application data folder. Detect reads the .mfst manifests in the root's
 * subfolder named after the title. It pulls a URL-escaped install directory from each one, joins
 * the relative ExePath onto it, and keeps every existing file before GetIcon runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TELVIRIX.Common;
using TELVIRIX.Exceptions;
using Microsoft.Win32;

namespace TELVIRIX.Detection.Detectors;

internal class EAAppDetector : BaseDetector
{
	private readonly string _eaPath;

	private const string InstallLocationPattern = "dipinstallpath=";

	/// <summary>
	/// Matches every character that is not a letter, digit, space or hyphen, so AppName "Game: Ed!"
	/// becomes the folder name "Game Ed".
	/// </summary>
	private static readonly Regex AlphanumericRegex = new Regex("[^a-zA-Z0-9 -]", RegexOptions.None);

	public override bool DetectorVendorAvailable { get; }

	public EAAppDetector()
	{
		_eaPath = GetEAAppPathFromRegistry();
		// The registry directory is kept only if it exists. Otherwise the fallback path is used
		// even if it is missing too, and the check below records that in DetectorVendorAvailable.
		if (string.IsNullOrEmpty(_eaPath) || !System.IO.Directory.Exists(_eaPath))
		{
			_eaPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + System.IO.Path.DirectorySeparatorChar + "Origin" + System.IO.Path.DirectorySeparatorChar + "LocalContent";
		}
		Logger.Verbose("Validating EA App LocalContent directory (" + _eaPath + ")");
		if (!System.IO.Directory.Exists(_eaPath))
		{
			Logger.Warning("EA App cache directory doesn't exist (" + _eaPath + ")");
			DetectorVendorAvailable = false;
		}
		else
		{
			DetectorVendorAvailable = true;
		}
	}

	public override DetectionResult? Detect(string args)
	{
		Logger.Info("EA App detector initialized with args: " + args);
		EAAppDetectorArgs eAAppDetectorArgs = ParseArgs(args);
		if (string.IsNullOrWhiteSpace(eAAppDetectorArgs.AppName) || string.IsNullOrWhiteSpace(eAAppDetectorArgs.ExePath))
		{
			Logger.Warning("Invalid arguments");
			return null;
		}
		if (string.IsNullOrEmpty(_eaPath))
		{
			Logger.Warning("EA App cache directory doesn't exist (" + _eaPath + ")");
			return null;
		}
		string appCacheDirectory = _eaPath + System.IO.Path.DirectorySeparatorChar + AlphanumericRegex.Replace(eAAppDetectorArgs.AppName, "");
		Logger.Verbose("Looking for EA App application cache directory (" + appCacheDirectory + ")");
		if (!System.IO.Directory.Exists(appCacheDirectory))
		{
			Logger.Warning("EA App application cache doesn't exist");
			return null;
		}
		string[] files = System.IO.Directory.GetFiles(appCacheDirectory, "*.mfst", System.IO.SearchOption.TopDirectoryOnly);
		if (files.Length < 1)
		{
			Logger.Warning("Application cache files not found");
			return null;
		}
		DetectionResult detectionResult = new DetectionResult();
		foreach (string manifestFile in files)
		{
			try
			{
				string manifestContent = System.IO.File.ReadAllText(System.IO.Path.Combine(appCacheDirectory, manifestFile));
				List<string> manifestFields = manifestContent.Split("&".ToCharArray()).ToList();
				// Takes the first field that contains the key in any letter case and is longer
				// than the key, so a bare "dipinstallpath=" with no value is skipped.
				string installLocation = manifestFields.Find((string e) => e.ToLower().Contains(InstallLocationPattern.ToLower()) && e.ToLower().Length > InstallLocationPattern.Length);
				if (string.IsNullOrWhiteSpace(installLocation))
				{
					Logger.Verbose("Install Location not found in file " + manifestFile);
					continue;
				}
				installLocation = Regex.Replace(installLocation, Regex.Escape(InstallLocationPattern), "", RegexOptions.IgnoreCase).Trim();
				// For example, the field dipinstallpath=C%3a%5cGames%5cX becomes C:\Games\X after
				// the key is stripped, the text trimmed and the escapes decoded.
				string installDirectory = Uri.UnescapeDataString(installLocation);
				string executablePath = System.IO.Path.Combine(installDirectory, eAAppDetectorArgs.ExePath);
				Logger.Info("Checking executable (" + executablePath + ")");
				if (System.IO.File.Exists(executablePath))
				{
					detectionResult.ExecutableLocations.Add(executablePath);
					Logger.Info("Executable found and added (" + executablePath + ")");
				}
				else
				{
					Logger.Warning("Executable not found (" + executablePath + ")");
				}
			}
			catch (Exception ex)
			{
				// A failure while reading or parsing one manifest is logged, and the loop moves on
				// to the next file.
				Logger.Error("Unknown error in EAAppDetector.Detect");
				Logger.Error(ex.Message);
			}
		}
		if (detectionResult.ExecutableLocations.Count == 0)
		{
			return null;
		}
		detectionResult.IconBitmap = GetIcon(detectionResult.ExecutableLocations);
		return detectionResult;
	}

	private static EAAppDetectorArgs ParseArgs(string args)
	{
		Logger.Verbose("Parsing arguments");
		EAAppDetectorArgs result = default(EAAppDetectorArgs);
		// Expects "AppName;ExePath", and only the first two segments are read. So "My
		// Game;bin\game.exe;x" gives AppName "My Game" and ExePath "bin\game.exe". An ExePath with
		// invalid path characters stays null and triggers the throw below.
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
		Logger.Verbose("Arguments parsed");
		return result;
	}

	private static string? GetEAAppPathFromRegistry()
	{
		Logger.Verbose("Looking for EA App path in registry");
		string eAAppParameterFromRegistry = GetEAAppParameterFromRegistry("ClientPath");
		// Accepts ClientPath only when it names an existing file in an existing directory, and
		// returns that file's directory rather than the file itself.
		if (!string.IsNullOrWhiteSpace(eAAppParameterFromRegistry) && System.IO.Directory.Exists(new System.IO.FileInfo(eAAppParameterFromRegistry).DirectoryName) && System.IO.File.Exists(eAAppParameterFromRegistry))
		{
			Logger.Verbose("EA App path found in registry (" + eAAppParameterFromRegistry + ")");
			return new System.IO.FileInfo(eAAppParameterFromRegistry).DirectoryName;
		}
		Logger.Verbose("EA App path not found in registry");
		return null;
	}

	private static string? GetEAAppParameterFromRegistry(string key)
	{
		try
		{
			using RegistryKey eAAppMainKey = GetEAAppMainKey();
			// A missing key or value yields null, and any registry exception is also turned into
			// null.
			return eAAppMainKey?.GetValue(key)?.ToString();
		}
		catch (Exception)
		{
			return null;
		}
	}

	private static RegistryKey? GetEAAppMainKey()
	{
		// Checks the WOW6432Node path first and falls back to the plain SOFTWARE\Origin path.
		return Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Origin") ?? Registry.LocalMachine.OpenSubKey("SOFTWARE\\Origin");
	}
}
