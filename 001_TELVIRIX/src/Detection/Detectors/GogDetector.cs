/*
 * Finds a GOG title's executable from the registry. The argument is a product ID; the key
 * SOFTWARE\WOW6432Node\GOG.com\Games\<id> under HKLM is opened, and its exe value is reported only
 * if that file exists. A missing key, a missing value or a missing file each gives null.
 */
using System.IO;
using TELVIRIX.Common;
using TELVIRIX.Exceptions;
using Microsoft.Win32;

namespace TELVIRIX.Detection.Detectors;

internal class GogDetector : BaseDetector
{
	public override bool DetectorVendorAvailable => true;

	public GogDetector()
	{
	}

	public override DetectionResult? Detect(string args)
	{
		Logger.Info("GogDetector detection started with " + args);
		GogDetectorArgs gogDetectorArgs = ParseArgs(args);
		if (string.IsNullOrWhiteSpace(gogDetectorArgs.ProductId))
		{
			Logger.Warning("Invalid arguments");
			return null;
		}
		Logger.Verbose("Checking entry " + gogDetectorArgs.ProductId);
		using RegistryKey registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).OpenSubKey("SOFTWARE\\WOW6432Node\\GOG.com\\Games\\" + gogDetectorArgs.ProductId);
		// The key is opened in the default registry view, with the WOW6432Node segment written
		// into the path, and the using declaration disposes it when Detect returns.
		if (registryKey == null)
		{
			return null;
		}
		Logger.Verbose("Game with ProductID " + gogDetectorArgs.ProductId + " found, getting exe path");
		string executablePath = registryKey.GetValue("exe")?.ToString();
		DetectionResult detectionResult = new DetectionResult();
		Logger.Info("Checking executable (" + executablePath + ")");
		if (executablePath != null && File.Exists(executablePath))
		{
			detectionResult.ExecutableLocations.Add(executablePath);
			Logger.Info("Executable found and added (" + executablePath + ")");
			detectionResult.IconBitmap = GetIcon(detectionResult.ExecutableLocations);
			return detectionResult;
		}
		Logger.Warning("Executable not found (" + executablePath + ")");
		return null;
	}

	private static GogDetectorArgs ParseArgs(string args)
	{
		Logger.Verbose("Parsing arguments");
		GogDetectorArgs result = default(GogDetectorArgs);
		// The whole argument becomes the product ID, with no trimming or path-character check, so
		// "123" opens ...\Games\123.
		if (!string.IsNullOrWhiteSpace(args))
		{
			result.ProductId = args;
		}
		if (string.IsNullOrWhiteSpace(result.ProductId))
		{
			throw new InvalidDetectionArgsException("Invalid ProductID Value");
		}
		Logger.Verbose("Arguments parsed");
		return result;
	}
}
