/*
 * Finds a 3DMark benchmark executable from a relative path passed as the whole argument string. It
 * checks under ProgramData\UL\3DMark and also under the folder named in customPathInUse.txt, when
 * that file names one. Every existing candidate is returned with an icon; if none exists, the
 * result is null.
 */
using TELVIRIX.Extensions;

namespace TELVIRIX.Detection.Detectors;

internal class UL3DMarkBenchmarkDetector : BaseDetector
{
    /// <summary>
    /// Built by string concatenation, e.g. C:\ProgramData\UL\3DMark. Detect gives up when this
    /// folder is absent, even if the custom folder would hold the executable.
    /// </summary>
    private readonly string _3dMarkProgramDataPath =
        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\UL\\3DMark";

    public override bool DetectorVendorAvailable => true;

    public override DetectionResult? Detect(string args)
    {
        Logger.Info("UL3DMarkBenchmarkDetector detection started with " + args);
        var detectorArgs = ParseArgs(args);
        if (string.IsNullOrWhiteSpace(detectorArgs.ExeRelativePath))
        {
            Logger.Warning("Invalid args");
            return null;
        }

        if (!Directory.Exists(_3dMarkProgramDataPath))
        {
            Logger.Warning("3DMark ProgramData directory not found");
            return null;
        }

        var basePath =
            new List<string> { Path.Combine(_3dMarkProgramDataPath, detectorArgs.ExeRelativePath) };

        // this file if present could allow an arbitrary dll/exe to be run on the device, so UNC paths are rejected
        var customPathFile = Path.Combine(_3dMarkProgramDataPath, "customPathInUse.txt");
        if (File.Exists(customPathFile))
        {
            var customPath = File.ReadAllText(customPathFile).Trim();
            // GetFullPath resolves a relative custom path against the process's current directory.
            // An empty file leaves the string empty, so only the default location is checked.
            customPath = customPath.Length == 0 ? customPath : Path.GetFullPath(customPath);
            if (customPath.Length > 0 && !customPath.PathIsUNC())
            {
                basePath.Add(Path.Combine(customPath, detectorArgs.ExeRelativePath));
            }
        }

        var result = new DetectionResult();
        foreach (var path in basePath.Where(File.Exists))
        {
            result.ExecutableLocations.Add(path);
        }

        if (result.ExecutableLocations.Count == 0)
        {
            return null;
        }

        result.IconBitmap = GetIcon(result.ExecutableLocations);
        return result;
    }

    private static UL3DMarkBenchmarkDetectorArgs ParseArgs(string? args)
    {
        Logger.Verbose("Parsing arguments");
        var result = new UL3DMarkBenchmarkDetectorArgs();
        // The entire argument is the relative exe path; blank input or invalid path characters
        // lead to an InvalidDetectionArgsException below.
        if (!string.IsNullOrWhiteSpace(args) && !Common.HasInvalidPathCharacters(args))
        {
            result.ExeRelativePath = args;
        }

        if (string.IsNullOrWhiteSpace(result.ExeRelativePath))
        {
            throw new Exceptions.InvalidDetectionArgsException("Invalid relative ExePath Value");
        }

        Logger.Verbose("Arguments parsed");
        return result;
    }
}
