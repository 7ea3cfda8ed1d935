/*
 * Finds an application's executable from a path stored in a single registry value. Detect parses a
 * "key;valueName;exePath" argument and reads the value with Registry.GetValue. If the value names
 * a file, it is reduced to its containing folder, and the relative executable path is appended.
 * The result carries that one executable and its icon, or is null when any step finds nothing.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace TELVIRIX.Detection.Detectors;

internal class RegkeyPathDetector : BaseDetector
{
    public override bool DetectorVendorAvailable => true;

    public override DetectionResult? Detect(string args)
    {
        Common.Logger.Info("RegkeyPath detection started with " + args);

        var arg = ParseArg(args);
        if (string.IsNullOrWhiteSpace(arg.Key) || string.IsNullOrWhiteSpace(arg.Value) || string.IsNullOrWhiteSpace(arg.ExePath))
        {
            Common.Logger.Warning("Invalid arguments");
            return null;
        }

        string? result;
        try
        {
            // Key must be a full name starting with a hive root such as HKEY_LOCAL_MACHINE. An
            // unknown root throws and is caught below, while a missing key or value gives null.
            result = Registry.GetValue(arg.Key, arg.Value, null)?.ToString();
            if (result == null)
            {
                Common.Logger.Warning($"{arg.Value} not found in {arg.Key}");
                return null;
            }
            Common.Logger.Verbose($"{arg.Value} found in {arg.Key}");
        }
        catch (Exception e)
        {
            Common.Logger.Error("Unknown error in RegkeyPathDetector.Detect");
            Common.Logger.Error(e.Message);
            return null;
        }

        // The stored value may name either a file or a folder; a path that is neither ends
        // detection.
        if (!File.Exists(result) && !Directory.Exists(result))
        {
            Common.Logger.Warning($"File or directory doesn't exist ({result})");
            return null;
        }

        // When the value names a file, its parent folder becomes the base, so ExePath is resolved
        // beside that file. Example: "C:\Games\X\launcher.exe" with ExePath "bin\x.exe" yields
        // "C:\Games\X\bin\x.exe".
        if (!File.GetAttributes(result).HasFlag(FileAttributes.Directory))
        {
            Common.Logger.Verbose($"{result} is a directory");
            try
            {
                result = new FileInfo(result).DirectoryName;
            }
            catch (Exception e)
            {
                Common.Logger.Error("Unable to get directory from path");
                Common.Logger.Error(e.Message);
                return null;
            }
        }

        // DirectoryName is null for a root path, which ends detection here.
        if (result == null)
        {
            return null;
        }
            
        var output = new DetectionResult();
        var fullPath = Path.Combine(result, arg.ExePath);
        Common.Logger.Info($"Checking executable ({fullPath})");
        if (File.Exists(fullPath))
        {
            output.ExecutableLocations.Add(fullPath);
            Common.Logger.Info($"Executable found and added ({fullPath})");
        }
        else
        {
            Common.Logger.Warning($"Executable not found ({fullPath})");
        }
        
        if (output.ExecutableLocations.Count == 0)
        {
            return null;
        }

        output.IconBitmap = GetIcon(output.ExecutableLocations);

        return output;
    }

    private static RegkeyPathDetectorArgs ParseArg(string args)
    {
        Common.Logger.Verbose("Parsing arguments");

        var output = new RegkeyPathDetectorArgs();
        if (!string.IsNullOrWhiteSpace(args))
        {
            // Exactly two semicolons are required, giving three segments. Any other count leaves
            // all fields empty, and the checks below throw.
            if (Regex.Matches(args, ";").Count == 2)
            {
                // Leading backslashes are trimmed, so "\HKEY_CURRENT_USER\Software\X" is still
                // accepted by Registry.GetValue.
                output.Key = args.Split(';')[0].TrimStart('\\');
                output.Value = args.Split(';')[1];
                if (!Common.HasInvalidPathCharacters(args.Split(';')[2]))
                {
                    output.ExePath = args.Split(';')[2];
                }
            }
        }
        
        if (string.IsNullOrWhiteSpace(output.Key))
        {
            throw new Exceptions.InvalidDetectionArgsException("Invalid Key Value");
        }
        
        if (string.IsNullOrWhiteSpace(output.Value))
        {
            throw new Exceptions.InvalidDetectionArgsException("Invalid ValueName Value");
        }
        
        if (string.IsNullOrWhiteSpace(output.ExePath))
        {
            throw new Exceptions.InvalidDetectionArgsException("Invalid ExePath Value");
        }

        Common.Logger.Verbose("Arguments parsed");
        return output;
    }
}
