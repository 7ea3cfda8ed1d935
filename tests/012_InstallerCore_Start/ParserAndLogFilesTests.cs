/*
 * Tests the command-line parser and the log-file manager taken from the AddInstallerCore
 * container. Parse builds a new container on each call, swaps in the given arguments and a Screen
 * console, runs ParseArgs once, and returns the provider, its result and the recorded console
 * lines, so each call starts from a new parser. Tests check ParsedSwitches after a success and the
 * single Lang message after a failure. The log test pairs a parsed --report path with the
 * manager's pruning and copying.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Installer.Core;
using Installer.Core.Resources.Languages;
using Installer.Core.Services.Collectors.CommandLineArgsCollector;
using Installer.Core.Services.CommandLineArgsParser;
using Installer.Core.Services.ConsoleManager;
using Installer.Core.Services.LoggingServices;
using Installer.Core.Utilities.Logging;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace InstallerCoreStart.Tests;

public class ParserAndLogFilesTests
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so each test gets its own folder.
    /// </summary>
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "startTests_" + Guid.NewGuid().ToString("N"))).FullName;

    static ParserAndLogFilesTests()
    {
        Logger.PrepareLogger(null!, null!, new[] { Path.Combine(Path.GetTempPath(), "InstallerCoreStart.Tests.log") });
    }

    /// <summary>The composition root with the command line given here and the console's lines recorded.</summary>
    private static (ServiceProvider Services, bool Parsed, List<string> Screen) Parse(params string[] args)
    {
        var screen = new Screen();
        var services = new ServiceCollection().AddInstallerCore()
            .AddSingleton<ICommandLineArgsCollector>(new Args(args))
            .AddSingleton<IConsoleManager>(screen)
            .BuildServiceProvider();
        // The returned list is Screen's own, so it holds the lines ParseArgs wrote and any written
        // later through the same console.
        return (services, services.GetRequiredService<IArgsParserService>().ParseArgs(), screen.Lines);
    }

    [Fact]
    public void Report_AcceptsALogFile_AndRefusesAnotherExtension()
    {
        var log = Path.Combine(_dir, "x.log");
        var (services, parsed, _) = Parse("--report", log);
        Assert.True(parsed);
        Assert.Equal(log, services.GetRequiredService<IArgsParserService>().ParsedSwitches.Report);

        (services, parsed, var screen) = Parse("/report", Path.Combine(_dir, "x.exe"));
        // The slash spelling of the switch is parsed as well. This refusal comes from the .exe
        // extension, and it leaves ParsedSwitches null.
        Assert.False(parsed);
        Assert.Null(services.GetRequiredService<IArgsParserService>().ParsedSwitches);
        Assert.Equal(Lang.CommandLineParser_LogFilePathInvalidFormatError, Assert.Single(screen));
    }

    [Fact]
    public void UnknownSwitch_GivesTheUnknownArgumentMessage()
    {
        // A valid switch before the unknown one does not rescue the parse: it still fails with
        // exactly one message.
        var (_, parsed, screen) = Parse("--outputFullLog", "--noSuchSwitch");
        Assert.False(parsed);
        Assert.Equal(Lang.CommandLineParser_InvalidCmdParameters, Assert.Single(screen));
    }

    [Fact]
    public void Language_SupportedCultureIsSet_UnknownOneIsRefused()
    {
        var (services, parsed, _) = Parse("-g", "de-DE");
        Assert.True(parsed);
        Assert.Equal("de-DE", services.GetRequiredService<IArgsParserService>().ParsedSwitches.LanguageCode);

        (_, parsed, var screen) = Parse("-g", "xx-XX");
        Assert.False(parsed);
        Assert.StartsWith(Lang.CommandLineParser_LanguageCodeError, Assert.Single(screen));
        // Beyond the language error text, the refusal message also names a supported code such as
        // de-DE.
        Assert.Contains("de-DE", screen[0]);
    }

    [Fact]
    public void LoggerFilesManager_KeepsTheNewestRuns_AndCopiesTheLogToTheReportFolder()
    {
        var logs = Directory.CreateDirectory(Path.Combine(_dir, "logs")).FullName;
        // Writes six Install logs, with run n last written n-10 minutes ago: run 1 is the oldest
        // at 9 minutes, and run 6 the newest at 4.
        for (var run = 1; run <= 6; run++)
        {
            var file = Path.Combine(logs, $"Installer_20240101_00000{run}_Install.log");
            File.WriteAllText(file, "run " + run);
            File.SetLastWriteTime(file, DateTime.Now.AddMinutes(run - 10));
        }

        // The Uninstall log has the lowest time in its name, yet the expected list keeps it. Here,
        // with isUninstallation false, only Install logs are pruned: runs 1 and 2 go and four
        // remain.
        var uninstall = Path.Combine(logs, "Installer_20240101_000000_Uninstall.log");
        File.WriteAllText(uninstall, "uninstall");
        var report = Path.Combine(Directory.CreateDirectory(Path.Combine(_dir, "report")).FullName, "x.log");
        var (services, parsed, _) = Parse("--report", report);
        Assert.True(parsed);
        var manager = services.GetRequiredService<ILoggerFilesManager>();

        Assert.True(manager.PrepareInstallerLogFileDirectory(logs, isUninstallation: false));
        var kept = Directory.GetFiles(logs).Select(Path.GetFileName).Order().ToArray();
        Assert.Equal(new[]
        {
            "Installer_20240101_000000_Uninstall.log", "Installer_20240101_000003_Install.log", "Installer_20240101_000004_Install.log",
            "Installer_20240101_000005_Install.log", "Installer_20240101_000006_Install.log",
        }, kept);

        var latest = Path.Combine(logs, "Installer_20240101_000006_Install.log");
        // This file is named after the log with a suffix, and it is copied along with the log.
        File.WriteAllText(Path.Combine(logs, "Installer_20240101_000006_Install_dump.txt"), "beside");
        manager.CopyLogFilesToAdditionalLocationIfNeeded(latest);
        // The copy lands in the folder of the --report path under the log's own name, not under
        // x.log.
        Assert.Equal("run 6", File.ReadAllText(Path.Combine(_dir, "report", "Installer_20240101_000006_Install.log")));
        Assert.True(File.Exists(Path.Combine(_dir, "report", "Installer_20240101_000006_Install_dump.txt")));
    }

    private sealed class Args(string[] args) : ICommandLineArgsCollector
    {
        public ICollection<string> GetCommandLineArgs() => args;
    }

    private sealed class Screen : IConsoleManager
    {
        public List<string> Lines { get; } = new();

        /// <summary>
        /// Log messages are dropped, so Lines holds only the lines written for the user.
        /// </summary>
        public void WriteLine(string message, bool isLogMessage)
        {
            if (!isLogMessage)
            {
                Lines.Add(message);
            }
        }
    }
}
