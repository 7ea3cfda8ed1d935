/*
 * Launches an existing executable through the shell with the runas verb, which requests elevation,
 * and reports whether a process was started. Every outcome is logged, and any exception, including
 * a missing file, ends in a false return.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Installer.Core.Services.AppRunner;

public class AppRunner: IAppRunner
{
    public bool Run(string path)
    {
        try
        {
            Installer.Core.Utilities.Logging.Logger.Message($"Launching app: \"{path ?? "NULL"}\"");

            // Checking first turns a missing file into a FileNotFoundException that the catch
            // below logs with the path.
            if (!File.Exists(path))
                throw new FileNotFoundException(path);

            var pathFileInfo = new FileInfo(path);
            var dir = pathFileInfo.DirectoryName ?? string.Empty;
            // The runas verb only works with shell execution, and the quotes keep a path with
            // spaces as one file name.
            var info = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = $"\"{path}\"",
                Verb = "runas",
                WorkingDirectory = dir
            };
            using var process = new Process() {StartInfo = info};
            
            var isAppLaunched = process.Start();
            if (isAppLaunched)
                Installer.Core.Utilities.Logging.Logger.Message($"App \"{path ?? "NULL"}\" has been launched successfully");
            else
                Installer.Core.Utilities.Logging.Logger.Error($"App \"{path ?? "NULL"}\" launch failed");

            return isAppLaunched;
        }
        catch (Exception e)
        {
            Installer.Core.Utilities.Logging.Logger.Exception(e, $"Something went wrong while starting app. Path = \"{path ?? "NULL"}\"");
        }

        return false;
    }
}
