/*
 * The installer's start: resolves Installer.Core's services from its composition root, parses the
 * command line, prepares the log files and runs the driver-information run: the package's INF files
 * beside the program, the Intel devices, the package INFs that match each device, and the times taken.
 * Exit codes: 0 done, 1 command line refused, 2 no log file could be created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Installer.Core;
using Installer.Core.Services.Collectors.DeviceBundleCollector;
using Installer.Core.Services.Collectors.DeviceCollector;
using Installer.Core.Services.Collectors.DriverCollector;
using Installer.Core.Services.Collectors.LanguageCollector;
using Installer.Core.Services.CommandLineArgsParser;
using Installer.Core.Services.ConsoleManager;
using Installer.Core.Services.InstallationHelpers.PerformanceMeasurer;
using Installer.Core.Services.LoggingServices;
using Installer.Core.Utilities.Logging;
using Microsoft.Extensions.DependencyInjection;

internal static class Program
{
    private static async Task<int> Main()
    {
        using var services = new ServiceCollection().AddInstallerCore().BuildServiceProvider();
        var argsParser = services.GetRequiredService<IArgsParserService>();
        var console = services.GetRequiredService<IConsoleManager>();

        // Until a log file exists, errors go to the console only (the logger's own fallback, the
        // event log, is Windows-only).
        Logger.PrepareLogger(argsParser, console, Array.Empty<string>());
        if (!argsParser.ParseArgs())
        {
            return 1;
        }

        var switches = argsParser.ParsedSwitches;
        var languages = services.GetRequiredService<ILanguageCollector>();
        if (switches.LanguageCode != null)
        {
            languages.InstallerCulture = new CultureInfo(switches.LanguageCode);
        }

        CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = languages.InstallerCulture;

        // The default log (its folder trimmed to the newest runs) and the --report file, where each can be created.
        var logFiles = services.GetRequiredService<ILoggerFilesManager>();
        var logFilePaths = new List<string>();
        if (logFiles.PrepareInstallerLogFileDirectory(logFiles.DefaultInstallerLogFileDirectory, switches.UninstallerMode)
            && logFiles.CreateLogFile(logFiles.DefaultInstallerLogFileFullPath))
        {
            logFilePaths.Add(logFiles.DefaultInstallerLogFileFullPath);
        }

        // A relative --report path is taken from the working folder (the logger alone would take it from the program's).
        if (switches.Report != null && logFiles.CreateLogFile(Path.GetFullPath(switches.Report)))
        {
            logFilePaths.Add(Path.GetFullPath(switches.Report));
        }

        if (logFilePaths.Count == 0)
        {
            console.WriteLine("No log file could be created.", false);
            return 2;
        }

        Logger.PrepareLogger(argsParser, console, logFilePaths);
        Logger.Message($"Installer started: {string.Join(' ', Environment.GetCommandLineArgs()[1..])}; culture {CultureInfo.CurrentUICulture.Name}.");

        var times = services.GetRequiredService<IPerformanceMeasurer>();
        var watch = Stopwatch.StartNew();
        await services.GetRequiredService<IInstallerDriverCollector>().InstallerInfFiles;
        times.OperationsTimes.Add(new OperationTime("Collecting installer INF files", watch.Elapsed));

        watch.Restart();
        var devices = await services.GetRequiredService<IDevicesCollector>().SupportedDevices;
        Logger.Message(services.GetRequiredService<IDeviceDetailsPreparer>().PrepareDetailedInfoAboutDevices(devices, "Intel devices:"));
        times.OperationsTimes.Add(new OperationTime("Collecting devices", watch.Elapsed));

        watch.Restart();
        var bundles = await services.GetRequiredService<IDeviceBundleCollector>().IntelDevicesWithMatchingInfFiles;
        Logger.Message(services.GetRequiredService<IDeviceBundleDetailsPreparer>().PrepareDetailedInfoAboutDeviceBundles(bundles, "Devices with matching INF files:"));
        times.OperationsTimes.Add(new OperationTime("Matching devices with INF files", watch.Elapsed));

        times.LogTimes();
        return 0;
    }
}
