/*
 * Small checks on helper services. Display settings are validated against a fixed mode list and
 * decoded back to codes. Other tests cover the directory copier's overwrite rule, the text remover
 * and match-position helper, and the logger and status informer passing messages to observers. A
 * last test checks where and under what name the memory dump collector writes its file. Most
 * services resolve from a Root. The display test builds its classes directly over ModeList, and
 * Observer records what both observer kinds receive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Services.Collectors.MemoryDumpCollector;
using Installer.Core.Services.CommandLineArgsParser;
using Installer.Core.Services.GeneralHelpers.DirectoryHelpers.DirectoryCopier;
using Installer.Core.Services.GeneralHelpers.TextHelpers.TextPositionMatcher;
using Installer.Core.Services.GeneralHelpers.TextHelpers.TextRemover;
using Installer.Core.Services.InstallationHelpers.InstallationStatusInformer;
using Installer.Core.Services.LoggingServices;
using Installer.Core.Services.SpecialModeServices.DisplaySettingService;
using Installer.Core.WindowsApi.DbghelpApi;
using Xunit;

namespace InstallerCoreServices.Tests;

public class HelpersTests
{
    [Fact]
    public void DisplaySettings_AValidCodeIsOneOfTheModes_AndModesDecodeToCodes()
    {
        // A code is four x-separated numbers, and a setting is valid only when it equals one of
        // these two modes.
        var modes = new ModeList(new DisplaySetting("1920x1080x32x60"), new DisplaySetting("1280x720x32x60"));
        var validator = new DisplaySettingValidator(modes);
        var decoder = new DisplaySettingDecoder();

        Assert.True(validator.IsSettingValid(new DisplaySetting("1280x720x32x60")));
        // Differs from a listed mode only in the last number, so it is refused.
        Assert.False(validator.IsSettingValid(new DisplaySetting("1280x720x32x30")));
        Assert.False(validator.IsSettingValid(new DisplaySetting("1280x720")));
        // Decoding each mode gives back its code, in list order.
        Assert.Equal(new[] { "1920x1080x32x60", "1280x720x32x60" }, modes.EnumAvailableDisplayModes().Select(decoder.DecodeToResCode));
    }

    [Fact]
    public void DirectoryCopier_CopiesTheTree_AndReportsAFileItMayNotOverwrite()
    {
        var root = new Root();
        root.Write("source/a.txt", "a");
        root.Write("source/sub/b.txt", "b");
        var copier = root.Get<IDirectoryCopier>();
        var source = new DirectoryInfo(Path.Combine(root.Dir, "source"));
        var target = Directory.CreateDirectory(Path.Combine(root.Dir, "target"));

        // The first copy into an empty target succeeds, and subfolders are copied too.
        Assert.True(copier.Copy(source, target, canBeOverwrite: false));
        Assert.Equal("b", File.ReadAllText(Path.Combine(target.FullName, "sub", "b.txt")));
        // The same copy without overwrite now fails because the files exist, and with overwrite it
        // succeeds.
        Assert.False(copier.Copy(source, target, canBeOverwrite: false));
        Assert.True(copier.Copy(source, target, canBeOverwrite: true));
    }

    [Fact]
    public void TextHelpers_RemoveTheFirstOccurrence_AndGiveAMatchsBounds()
    {
        var root = new Root();
        var remover = root.Get<ITextRemover>();
        var matcher = root.Get<ITextPositionMatcher>();

        Assert.Equal("a-b-c", remover.RemoveStringFromString("a-x-b-c", "x-"));
        // Only the first occurrence is removed: "a-x-b-x" loses its first "-x" and keeps the last.
        Assert.Equal("a-b-x", remover.RemoveStringFromString("a-x-b-x", "-x"));
        // Text that is not found leaves the input as it is, and a null input gives null.
        Assert.Equal("abc", remover.RemoveStringFromString("abc", "z"));
        Assert.Null(remover.RemoveStringFromString(null!, "z"));
        // In "ver 1.2", the match "1.2" starts at index 4 and has length 3, so the bounds are 4
        // and 7.
        Assert.Equal(new[] { 4, 7 }, matcher.GetTextPositionsAroundMatch(Regex.Match("ver 1.2", @"\d\.\d")));
        Assert.Empty(matcher.GetTextPositionsAroundMatch(Regex.Match("none", @"\d")));
    }

    [Fact]
    public void InstallationDetailsLogger_TellsObserversTheFormattedMessage_AndDropsOneThatDoesNotFormat()
    {
        var root = new Root();
        var observer = new Observer();
        root.Get<ILoggerSubject>().RegisterObserver(observer);
        var logger = root.Get<IInstallationDetailsLogger>();

        logger.Log("Installed {0} of {1}", 2, "3");
        // Format item {1} with only one argument cannot format, so this message is dropped rather
        // than thrown.
        logger.Log("Missing {1}", 2);
        logger.Log("Warned {0}", LoggerMessage.MessageType.Warning, "x");

        // Two of the three calls arrive, and the overload that takes a type marks the second as a
        // warning.
        Assert.Equal(new[] { "Installed 2 of 3", "Warned x" }, observer.Messages.Select(m => m.Message));
        Assert.Equal(LoggerMessage.MessageType.Warning, observer.Messages[1].Type);
    }

    [Fact]
    public void InstallationStatusInformer_TellsARegisteredObserverTheStatusText()
    {
        var informer = new Root().Get<IInstallationStatusInformer>();
        var observer = new Observer();
        informer.RegisterObserver(observer);

        // The observer receives the localized text for the status, not the enum name.
        informer.NotifyObservers(InstallationStatus.CollectingInfoAboutDrivers);
        informer.UnregisterObserver(observer);
        // After unregistering, the second status reaches no one.
        informer.NotifyObservers(InstallationStatus.InstallingExtras);

        Assert.Equal(new[] { Lang.InstallationStatus_CollectingInfoAboutDrivers }, observer.Statuses);
    }

    [Fact]
    public void MemoryDumpCollector_WritesTheDumpBesideTheReportLog_NamedByProcessAndTime()
    {
        // The report log sits in a fresh temp folder, so the only .dmp file found there is the one
        // this test made.
        var report = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dumpTests_" + Guid.NewGuid().ToString("N"))).FullName, "run.log");
        File.WriteAllText(report, "");
        var root = new Root("--report", report);
        Assert.True(root.Get<IArgsParserService>().ParseArgs());

        // The dump itself needs dbghelp (Windows-only): the collector reports failure, the file it named is there.
        Assert.False(root.Get<IMemoryDumpCollector>().CollectMemoryDumpForCurrentProcess(MINIDUMP_TYPE.MiniDumpNormal));

        var dump = Path.GetFileName(Assert.Single(Directory.GetFiles(Path.GetDirectoryName(report)!, "*.dmp")));
        // The name is the process name, an underscore, eight digits, a T and six digits.
        Assert.Matches($@"^{Regex.Escape(System.Diagnostics.Process.GetCurrentProcess().ProcessName)}_\d{{8}}T\d{{6}}\.dmp$", dump);
    }

    private sealed class ModeList(params DisplaySetting[] modes) : IDisplaySettingReader
    {
        public ICollection<DisplaySetting> EnumAvailableDisplayModes() => modes;

        /// <summary>
        /// Reports the first mode as the current one, so the list must not be empty.
        /// </summary>
        public DisplaySetting? GetActualDisplaySetting() => modes[0];
    }

    /// <summary>
    /// One class serves both observer kinds and records each message and each status text in
    /// arrival order.
    /// </summary>
    private sealed class Observer : ILoggerObserver, IInstallationStatusObserver
    {
        public List<LoggerMessage> Messages { get; } = new();
        public List<string> Statuses { get; } = new();

        public void ReactOnNewLogMessage(LoggerMessage message) => Messages.Add(message);

        public void ReactOnInstallationStatus(string status, params string[] messageParameters) => Statuses.Add(status);
    }
}
