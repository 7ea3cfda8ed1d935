/*
 * Validates one executable path given as the detection argument, expands environment variables in
 * it, and reports a detection only if that file exists. Detect calls ParseArgs first, so blank
 * input, or input that Common.HasInvalidPathCharacters rejects, throws
 * InvalidDetectionArgsException before any file check.
 */
using System;
using TELVIRIX.Common;
using TELVIRIX.Exceptions;

namespace TELVIRIX.Detection.Detectors;

internal class DefaultInstallPathDetector : BaseDetector
{
	public override bool DetectorVendorAvailable => true;

	public DefaultInstallPathDetector()
	{
	}

	public override DetectionResult? Detect(string args)
	{
		Logger.Verbose("DefaultInstallPath detection started with " + args);
		DefaultInstallPathDetectorArgs defaultInstallPathDetectorArgs = ParseArgs(args);
		if (string.IsNullOrWhiteSpace(defaultInstallPathDetectorArgs.ExePath))
		{
			throw new DetectionNotInitializedException("Detector not initialized properly");
		}
		Logger.Info("Checking executable (" + defaultInstallPathDetectorArgs.ExePath + ")");
		DetectionResult detectionResult = new DetectionResult();
		if (System.IO.File.Exists(defaultInstallPathDetectorArgs.ExePath))
		{
			detectionResult.ExecutableLocations.Add(defaultInstallPathDetectorArgs.ExePath);
		}
		// With a single candidate path, the list is empty exactly when the file was missing, and
		// null then means no detection.
		if (detectionResult.ExecutableLocations.Count == 0)
		{
			return null;
		}
		detectionResult.IconBitmap = GetIcon(detectionResult.ExecutableLocations);
		return detectionResult;
	}

	private static DefaultInstallPathDetectorArgs ParseArgs(string args)
	{
		Logger.Verbose("Parsing arguments");
		DefaultInstallPathDetectorArgs result = default(DefaultInstallPathDetectorArgs);
		if (!string.IsNullOrWhiteSpace(args) && !Common.HasInvalidPathCharacters(args))
		{
			// For example, %ProgramFiles%\App\app.exe becomes an absolute path; variables that are
			// not defined stay as written.
			result.ExePath = Environment.ExpandEnvironmentVariables(args);
		}
		if (string.IsNullOrWhiteSpace(result.ExePath))
		{
			throw new InvalidDetectionArgsException("Invalid ExePath value");
		}
		Logger.Verbose("Arguments parsed");
		return result;
	}
}
