/*
 * Drives TELVIRIXManager through a temporary Site in four ways: offline with the data the library
 * ships, against a catalogue the Site serves, against data an earlier manager stored after the
 * service stops, and with unusual detection actions. A last test checks that the database needs
 * its password. Each test creates a Site, may call Serve, then builds managers with a download
 * option; disposing the Site stops the service and deletes its folder. Parallel runs are turned
 * off for the assembly because the offline test changes ProgramFiles for the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LiteDB;
using TELVIRIX.Common;
using TELVIRIX.Data.Database;
using TELVIRIX.Extensions;
using Xunit;
using static TELVIRIX.Common.TelvirixConfiguration;

// The offline test sets a process-wide environment variable.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELVIRIX.Tests;

public class ManagerTests
{
    /// <summary>
    /// Action id that Site.Game gives to catalogue entries. In these tests an entry with this id is
    /// detected when its argument names an existing file, as 2001 is, and is not detected when the
    /// file is absent, as 2002 is.
    /// </summary>
    private const int DefaultInstallPath = 11;

    /// <summary>
    /// Widens a ReturnCode through int to nint, so the expected value and the manager's result have
    /// one type in Assert.Equal.
    /// </summary>
    private static nint Code(ReturnCode code) => (int)code;

    [Fact]
    public void ForceOffline_UsesShippedMasterData_AndDetectsByDefaultInstallPath()
    {
        using var site = new Site();
        var exe = site.MakeFile("Programs/Nebula Drift/NebulaDrift.exe");
        var saved = Environment.GetEnvironmentVariable("ProgramFiles");
        // Points ProgramFiles at the Site's Programs folder so that shipped title 1001 resolves to
        // the file made above; the old value is put back in finally.
        Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(site.Root, "Programs"));
        try
        {
            // Serve was not called, so ServiceAddress is null and ForceOffline answers from
            // shipped data only.
            var manager = site.Manager(DownloadOption.ForceOffline);

            // Only a non-error result is required, since offline answers need not be OK.
            Assert.False(manager.ListSupportedGames(out var games).IsError());
            Assert.Equal(new[] { 1001, 1002, 1003 }, games.Select(g => g.TitleId).Order());

            Assert.Equal(Code(ReturnCode.OFFLINE_COMPLETED), manager.DetectGame(out var detected, 1001));
            Assert.True(detected!.Detected);
            Assert.Equal(exe, detected.ExecutableLocation);

            // Once the file is gone, detection reports OFFLINE_NOT_DETECTED and the game leaves
            // the detected list, so a stored detection does not outlive its executable.
            File.Delete(exe);
            Assert.Equal(Code(ReturnCode.OFFLINE_NOT_DETECTED), manager.DetectGame(1001));
            manager.ListDetectedGames(out var detectedGames);
            Assert.Empty(detectedGames);
        }
        finally
        {
            Environment.SetEnvironmentVariable("ProgramFiles", saved);
        }
    }

    [Fact]
    public async Task AgainstService_ListsCatalogue_NamesGame_AndDetectsAll()
    {
        using var site = new Site();
        var exe = site.MakeFile("Found/Found.exe");
        site.Serve([
            Site.Game(2001, "Found Game", (DefaultInstallPath, exe)),
            Site.Game(2002, "Missing Game", (DefaultInstallPath, Path.Combine(site.Root, "Missing.exe")))
        ]);
        var manager = site.Manager(DownloadOption.ForceDownload);

        Assert.Equal(Code(ReturnCode.OK), manager.ListSupportedGames(out var games));
        Assert.Equal(new[] { 2001, 2002 }, games.Select(g => g.TitleId).Order());

        Assert.Equal(Code(ReturnCode.OK), manager.GetGameName(out var name, 2002));
        Assert.Equal("Missing Game", name);

        // DetectGames keeps only games found on disk, so 2002 with its absent file is left out and
        // a single entry remains.
        Assert.Equal(Code(ReturnCode.OK), manager.DetectGames(out var detected));
        var game = Assert.Single(detected);
        Assert.Equal((2001, exe), (game.TitleId, game.ExecutableLocation));

        var streamed = new List<int>();
        await foreach (var info in manager.DetectGamesAsync())
        {
            streamed.Add(info.TitleId);
        }
        Assert.Equal([2001], streamed);
    }

    [Fact]
    public void ConfirmGameDetection_KeepsDetectionWhileTheExecutableExists()
    {
        using var site = new Site();
        var exe = site.MakeFile("Found/Found.exe");
        site.Serve([Site.Game(2001, "Found Game", (DefaultInstallPath, exe))]);
        var manager = site.Manager(DownloadOption.ForceDownload);

        // Confirmation reports GAME_NOT_DETECTED until DetectGame has recorded the game, then OK
        // while the file exists.
        Assert.Equal(Code(ReturnCode.GAME_NOT_DETECTED), manager.ConfirmGameDetection(2001));
        manager.DetectGame(2001);
        Assert.Equal(Code(ReturnCode.OK), manager.ConfirmGameDetection(2001));

        File.Delete(exe);
        Assert.Equal(Code(ReturnCode.GAME_NOT_DETECTED), manager.ConfirmGameDetection(2001));
        manager.ListDetectedGames(out var detectedGames);
        Assert.Empty(detectedGames);
    }

    [Fact]
    public void ServiceStopped_AnswersFromStoredData_WithOfflineCodes()
    {
        using var site = new Site();
        var exe = site.MakeFile("Found/Found.exe");
        site.Serve([
            Site.Game(2001, "Found Game", (DefaultInstallPath, exe)),
            Site.Game(2002, "Missing Game", (DefaultInstallPath, Path.Combine(site.Root, "Missing.exe")))
        ]);
        // A first manager downloads and stores the catalogue under the store folder. The next one
        // runs in Normal mode with the service stopped: it answers names with OK but detection
        // with offline codes.
        site.Manager(DownloadOption.ForceDownload).ListSupportedGames(out _);
        site.StopService();
        var manager = site.Manager(DownloadOption.Normal);

        Assert.False(manager.ListSupportedGames(out var games).IsError());
        Assert.Equal(2, games.Count);
        Assert.Equal(Code(ReturnCode.OK), manager.GetGameName(out var name, 2001));
        Assert.Equal("Found Game", name);
        Assert.Equal(Code(ReturnCode.OFFLINE_COMPLETED), manager.DetectGame(2001));
        Assert.Equal(Code(ReturnCode.OFFLINE_NOT_DETECTED), manager.DetectGame(2002));
    }

    [Fact]
    public void DetectionActions_BadArgumentsReported_UnknownActionSkipped()
    {
        using var site = new Site();
        var exe = site.MakeFile("Found/Found.exe");
        site.Serve([
            Site.Game(2003, "Bad Arguments", (DefaultInstallPath, "")),
            Site.Game(2004, "Unknown First", (99, "anything"), (DefaultInstallPath, exe)),
            Site.Game(2005, "No Actions")
        ]);
        var manager = site.Manager(DownloadOption.ForceDownload);

        // An empty argument on the game's only action gives INVALID_DETECTOR_ARGS.
        Assert.Equal(Code(ReturnCode.INVALID_DETECTOR_ARGS), manager.DetectGame(2003));

        // For 2004 the action with id 99 comes first. Detection is still OK because that action is
        // passed over and the next one finds the file, while asking for action 99 alone gives
        // UNKNOWN_DETECTION_ACTION.
        Assert.Equal(Code(ReturnCode.OK), manager.DetectGame(out var detected, 2004));
        Assert.Equal(exe, detected!.ExecutableLocation);
        Assert.Equal(Code(ReturnCode.UNKNOWN_DETECTION_ACTION), manager.DetectGameWithSpecificDetectionAction(2004, 99));
        Assert.Equal(Code(ReturnCode.OK), manager.DetectGameWithSpecificDetectionAction(2004, DefaultInstallPath));

        Assert.Equal(Code(ReturnCode.GAME_DETECTION_ACTIONS_ARE_MISSING), manager.DetectGame(2005));
    }

    [Fact]
    public void Database_CannotBeOpenedWithoutItsPassword()
    {
        using var site = new Site();
        site.Manager(DownloadOption.ForceOffline);
        // A CredentialManager on the same store folder yields the database location and password
        // that the manager's database uses.
        var credentials = new CredentialManager(Path.Combine(site.Root, "store"));

        // Listing the collections forces a read, which is expected to throw a LiteException when
        // no password is given.
        Assert.ThrowsAny<LiteException>(() =>
        {
            using var db = new LiteDatabase($"Filename={credentials.DbLocation}");
            db.GetCollectionNames().ToList();
        });

        using var opened = new LiteDatabase($"Filename={credentials.DbLocation};Password={credentials.DbPassword}");
        Assert.Contains("JsonStorage", opened.GetCollectionNames());
    }
}
