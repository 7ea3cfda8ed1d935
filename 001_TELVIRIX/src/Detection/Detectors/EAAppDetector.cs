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

	private static readonly Regex AlphanumericRegex = new Regex("[^a-zA-Z0-9 -]", RegexOptions.None);

	public override bool DetectorVendorAvailable { get; }

	public EAAppDetector()
	{
		_eaPath = GetEAAppPathFromRegistry();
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
		string text = _eaPath + System.IO.Path.DirectorySeparatorChar + AlphanumericRegex.Replace(eAAppDetectorArgs.AppName, "");
		Logger.Verbose("Looking for EA App application cache directory (" + text + ")");
		if (!System.IO.Directory.Exists(text))
		{
			Logger.Warning("EA App application cache doesn't exist");
			return null;
		}
		string[] files = System.IO.Directory.GetFiles(text, "*.mfst", System.IO.SearchOption.TopDirectoryOnly);
		if (files.Length < 1)
		{
			Logger.Warning("Application cache files not found");
			return null;
		}
		DetectionResult detectionResult = new DetectionResult();
		string[] array = files;
		foreach (string text2 in array)
		{
			try
			{
				string path = System.IO.File.ReadAllText(System.IO.Path.Combine(text, text2));
				List<string> list = path.Split("&".ToCharArray()).ToList();
				string text3 = list.Find((string e) => e.ToLower().Contains(InstallLocationPattern.ToLower()) && e.ToLower().Length > InstallLocationPattern.Length);
				if (string.IsNullOrWhiteSpace(text3))
				{
					Logger.Verbose("Install Location not found in file " + text2);
					continue;
				}
				text3 = Regex.Replace(text3, Regex.Escape(InstallLocationPattern), "", RegexOptions.IgnoreCase).Trim();
				string path2 = Uri.UnescapeDataString(text3);
				string text4 = System.IO.Path.Combine(path2, eAAppDetectorArgs.ExePath);
				Logger.Info("Checking executable (" + text4 + ")");
				if (System.IO.File.Exists(text4))
				{
					detectionResult.ExecutableLocations.Add(text4);
					Logger.Info("Executable found and added (" + text4 + ")");
				}
				else
				{
					Logger.Warning("Executable not found (" + text4 + ")");
				}
			}
			catch (Exception ex)
			{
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
			return eAAppMainKey?.GetValue(key)?.ToString();
		}
		catch (Exception)
		{
			return null;
		}
	}

	private static RegistryKey? GetEAAppMainKey()
	{
		return Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Origin") ?? Registry.LocalMachine.OpenSubKey("SOFTWARE\\Origin");
	}
}
