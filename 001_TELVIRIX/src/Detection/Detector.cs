using TELVIRIX.Data;
using TELVIRIX.Data.Database;
using TELVIRIX.Data.Database.Models;
using TELVIRIX.Detection.Detectors;
using TELVIRIX.Exceptions;
using TELVIRIX.Extensions;

namespace TELVIRIX.Detection;

/// <summary>
///     Runs a game's detection actions, in priority order, through the detectors they name. The first action that
///     finds an executable wins and its detection status is stored with the game; when none does, the status is
///     cleared. An action that fails (bad arguments, no detector, a detector that throws) does not end the run: the
///     next action is tried.
/// </summary>
internal class Detector
{
    private readonly TelvirixConfiguration _configuration;

    internal Detector(TelvirixConfiguration configuration)
    {
        _configuration = configuration;
    }

    /// <summary>Detects a game with all of its detection actions.</summary>
    internal IntPtr DetectGame(int titleId)
    {
        var rc = LoadGame(out var game, titleId);
        return Common.Exit(rc.IsError() ? rc : Detect(game!, null));
    }

    /// <summary>Detects a game with only the detection action of the given action id.</summary>
    internal IntPtr DetectGame(int titleId, int actionId)
    {
        var rc = LoadGame(out var game, titleId);
        return Common.Exit(rc.IsError() ? rc : Detect(game!, actionId));
    }

    /// <summary>Detects a game already read from the catalogue.</summary>
    internal ReturnCode DetectGame(Game game) => Detect(game, null);

    /// <summary>
    ///     Runs again the action that detected the game: its status is kept (with what the action finds now) or
    ///     cleared.
    /// </summary>
    internal IntPtr ConfirmGameDetection(int titleId)
    {
        var rc = LoadGame(out var game, titleId);
        if (rc.IsError())
        {
            return Common.Exit(rc);
        }

        var action = game!.TelvirixGameDetectionStatus?.DetectedByAction;
        if (!game.Detected || action == null)
        {
            Logger.Warning($"({titleId}) {game.TitleName} has no detection to confirm");
            return Common.Exit(ReturnCode.GAME_NOT_DETECTED);
        }

        var actionRc = RunAction(action, true, out var result);
        return Common.Exit(actionRc == ReturnCode.OK ? Save(game, action, result!.Value) : Save(game, null, default));
    }

    private ReturnCode LoadGame(out Game? game, int titleId)
    {
        using (var db = new TELVIRIXDatabase(_configuration.CredentialManager))
        {
            if (db.Games.Get(out game, titleId).IsOk())
            {
                return ReturnCode.OK;
            }
        }

        // Offline data read straight from the stored master JSON is not saved as a game yet
        var rc = new ApiDataProvider(_configuration).GetGameDataModelFromDb(out var gameDataModel, titleId);
        if (rc.IsError() || gameDataModel == null)
        {
            Logger.Error($"Game {titleId} not found");
            return rc.IsError() ? rc : ReturnCode.DB_GAME_NOT_FOUND;
        }

        game = Converter.ConvertApiToDb(gameDataModel);
        return ReturnCode.OK;
    }

    private ReturnCode Detect(Game game, int? actionId)
    {
        Logger.Info($"Detecting ({game.TitleId}) {game.TitleName}");
        var actions = (game.TelvirixGameDetectionActions ?? [])
            .Where(a => actionId == null || a.ActionId == actionId)
            .OrderBy(a => a.Priority)
            .ToList();

        if (actions.Count == 0)
        {
            Logger.Warning("No detection action to run");
            return actionId == null ? ReturnCode.GAME_DETECTION_ACTIONS_ARE_MISSING : ReturnCode.UNKNOWN_DETECTION_ACTION;
        }

        // Not detected, unless no action could look at all: then the first reason why
        bool searched = false;
        ReturnCode? firstFailure = null;
        foreach (var action in actions)
        {
            var rc = RunAction(action, false, out var result);
            if (rc == ReturnCode.OK)
            {
                return Save(game, action, result!.Value);
            }

            if (rc is ReturnCode.GAME_NOT_DETECTED or ReturnCode.VENDOR_APP_NOT_PRESENT)
            {
                searched = true;
            }
            else
            {
                firstFailure ??= rc;
            }
        }

        var saveRc = Save(game, null, default);
        return saveRc.IsError() || searched || firstFailure == null ? saveRc : firstFailure.Value;
    }

    private static ReturnCode RunAction(TelvirixGameDetection action, bool confirm, out DetectionResult? found)
    {
        found = null;
        try
        {
            var detector = CreateDetector((ActionNames)action.ActionId);
            if (detector == null)
            {
                Logger.Warning($"Unknown detection action {action.ActionId}, skipped");
                return ReturnCode.UNKNOWN_DETECTION_ACTION;
            }

            if (!detector.DetectorVendorAvailable)
            {
                Logger.Info($"{(ActionNames)action.ActionId}: vendor application not present");
                return ReturnCode.VENDOR_APP_NOT_PRESENT;
            }

            var result = confirm ? detector.ConfirmDetection(action.Arguments) : detector.Detect(action.Arguments);
            if (result == null || result.Value.ExecutableLocations.Count == 0)
            {
                return ReturnCode.GAME_NOT_DETECTED;
            }

            found = result;
            return ReturnCode.OK;
        }
        catch (Exception e) when (e is InvalidDetectionArgsException or DetectionNotInitializedException)
        {
            Logger.Error($"Detection action {action.ActionId}: {e.Message}");
            return ReturnCode.INVALID_DETECTOR_ARGS;
        }
        catch (MissingVendorApplicationException e)
        {
            Logger.Warning($"Detection action {action.ActionId}: {e.Message}");
            return ReturnCode.VENDOR_APP_NOT_PRESENT;
        }
        catch (Exception e)
        {
            Logger.Error($"Detection action {action.ActionId} failed: {e.Message}");
            return ReturnCode.GAME_NOT_DETECTED;
        }
    }

    private static BaseDetector? CreateDetector(ActionNames action) => action switch
    {
        ActionNames.ProgramsAndFeatures => new ProgramsAndFeaturesDetector(),
        ActionNames.Steam => new SteamDetector(),
        ActionNames.EAApp => new EAAppDetector(),
        ActionNames.RegkeyPath => new RegkeyPathDetector(),
        ActionNames.UbisoftConnect => new UbisoftConnectDetector(),
        ActionNames.ProgramsAndFeaturesSearch => new ProgramsAndFeaturesSearchDetector(),
        ActionNames.Epic => new EpicGamesDetector(),
        ActionNames.Wargaming => new WargamingDetector(),
        ActionNames.WindowsGameMode => new WindowsGameModeDetector(),
        ActionNames.DefaultInstallPath => new DefaultInstallPathDetector(),
        ActionNames.Gog => new GogDetector(),
        ActionNames.UL3DMarkBenchmark => new UL3DMarkBenchmarkDetector(),
        _ => null // Battlenet and AppxPackage have no detector
    };

    /// <summary>Stores the detection status of the action that found the game, or clears it (no action).</summary>
    private ReturnCode Save(Game game, TelvirixGameDetection? action, DetectionResult result)
    {
        game.Detected = action != null;
        game.TelvirixGameDetectionStatus = action == null ? null : new TelvirixGameDetectionStatus
        {
            DetectedByAction = action,
            ExecutableLocation = result.ExecutableLocations[0],
            CoverImageLocation = result.CoverImageLocation,
            IconBitmap = result.IconBitmap,
            StartupArguments = (game.TelvirixGameStartupArguments ?? [])
                .Where(s => s.DetectionRestriction == null || s.DetectionRestriction.Count == 0 ||
                            s.DetectionRestriction.Contains(action.ActionId))
                .OrderBy(s => s.Priority)
                .ToList()
        };

        using var db = new TELVIRIXDatabase(_configuration.CredentialManager);
        if (db.Games.AddOrUpdate(game).IsError())
        {
            return ReturnCode.GAME_DETECTION_DATABASE_SAVE_ERROR;
        }

        Logger.Info(game.Detected ? $"Detected: {game.TelvirixGameDetectionStatus!.ExecutableLocation}" : "Not detected");
        return game.Detected ? ReturnCode.OK : ReturnCode.GAME_NOT_DETECTED;
    }
}
