/*
 * Supplies the master JSON, the full game list, detected games and single games by combining a
 * remote gameplay API with a local LiteDB database. Each public getter hands three fetch
 * strategies (API only, database only, API with database fallback) and a save step to one of the
 * two generic Get dispatchers. The dispatcher picks a strategy from the configured DownloadMode
 * and, on success, writes the result back to the database. The game list is built by loading the
 * master JSON, deserializing it into GameDataModel records and merging each with any stored Game
 * of the same title id. Every database step opens and disposes its own TELVIRIXDatabase
 * connection.
 */
using System.Text.Json;
using TELVIRIX.Common;
using TELVIRIX.Data.ApiConnection;
using TELVIRIX.Data.Database;
using TELVIRIX.Data.Database.Collections;
using TELVIRIX.Data.Database.Models;
using TELVIRIX.Exceptions;
using TELVIRIX.Extensions;

namespace TELVIRIX.Data;

internal class ApiDataProvider : DataProvider
{
    /// <summary>
    /// Both deserializers share these options, so JSON property names match model properties
    /// whatever their letter case.
    /// </summary>
    private static readonly JsonSerializerOptions SerializationOptions = new() {PropertyNameCaseInsensitive = true};

    internal ApiConnection.GameplayApi Api { get; }

    internal ApiDataProvider(TelvirixConfiguration telvirixConfiguration) : base(telvirixConfiguration)
    {
        // The API client is created once per provider and reused by every download method below.
        Api = new ApiConnection.GameplayApi(telvirixConfiguration.ApiBaseAddress);
    }

    /// <summary>
    /// Unwraps the stored JsonStorage to its Content text. masterJson stays null when the
    /// dispatcher fails or yields no storage object. The dispatcher's return code is passed through
    /// in both cases.
    /// </summary>
    internal ReturnCode GetMasterJson(out string? masterJson)
    {
        masterJson = null;
        Logger.Info("Getting MasterJson");
        var rc = Get(out JsonStorage? masterJsonStorage, GetMasterJsonFromApi, GetMasterJsonFromDb, GetMasterJsonFromBoth, AddOrUpdateMasterJson);
        if (!rc.IsOk() || masterJsonStorage == null) return rc;
        
        masterJson = masterJsonStorage.Content;
        return rc;
    }

    internal ReturnCode GetAllGames(out List<Game> games)
    {
        Logger.Info("Getting all games");
        return Get(out games, GetAllGamesFromApi, GetAllGamesFromDb, GetAllGamesFromBoth, AddOrUpdateGames);
    }

    /// <summary>
    /// Reads only the local database, whatever the DownloadMode. It returns Ok unless opening the
    /// database throws.
    /// </summary>
    internal ReturnCode GetAllDetectedGames(out List<Game> detectedGames)
    {
        detectedGames = [];
        
        using var db = new TELVIRIXDatabase(TelvirixConfiguration.CredentialManager);
        detectedGames = db.Games.GetAllDetected().ToList();
        
        return ReturnCode.Ok;
    }

    internal ReturnCode GetGame(out Game? game, int titleId)
    {
        Logger.Info($"Getting game with id: {titleId}");
        // titleId is forwarded unchanged to each of the three strategies and not to the save step.
        return Get(out game, titleId, GetGameFromApi, GetGameFromDb, GetGameFromBoth, AddOrUpdateGame);
    }
    
    #region Master

    /// <summary>
    /// Looks up the record named MasterJson. Any non-error lookup code is reported as
    /// USING_OFFLINE_DATA, so callers can tell the text did not come from the API. An error clears
    /// the output and becomes DB_JSON_NOT_FOUND.
    /// </summary>
    private ReturnCode GetMasterJsonFromDb(out JsonStorage? masterJsonStorage)
    {
        Logger.Info("Getting local master json");
        ReturnCode rc;
        using (var db = new TELVIRIXDatabase(TelvirixConfiguration.CredentialManager))
        {
            rc = (ReturnCode)db.JsonStorages.Get(out masterJsonStorage, "MasterJson");
        }

        if (!rc.IsError()) return ReturnCode.USING_OFFLINE_DATA;
        
        Logger.Error("MasterJson is missing from DB");
        masterJsonStorage = null;
        return ReturnCode.DB_JSON_NOT_FOUND;
    }
    
    /// <summary>
    /// This parameterless form matches GetFunc so the dispatcher can call it; the online version is
    /// then requested separately.
    /// </summary>
    private ReturnCode GetMasterJsonFromApi(out JsonStorage? masterJsonStorage)
    {
        return GetMasterJsonFromApi(out masterJsonStorage, null);
    }
    
    /// <summary>
    /// When onlineVersion is supplied, as GetMasterJsonFromBoth does, the version request is
    /// skipped and the given number is stored instead.
    /// </summary>
    private ReturnCode GetMasterJsonFromApi(out JsonStorage? masterJsonStorage, int? onlineVersion)
    {
        masterJsonStorage = null;
        Logger.Info("Downloading latest master json");
        string? downloadedMasterJson = null;
        // The download is wrapped in Retry.OnExpectedValue keyed on GATEWAY_EMPTY_RESPONSE. An
        // error code or null text returns that code with no storage object.
        var rc = Retry.OnExpectedValue(() =>
            Api.GetMasterJson(out downloadedMasterJson), ReturnCode.GATEWAY_EMPTY_RESPONSE, 2, 1);
        if (rc.IsError() || downloadedMasterJson == null) return rc;

        if (onlineVersion == null)
        {
            int version = 0;
            // The version request's code is ignored. A failed request leaves version at 0, and the
            // record is stored with version 0.
            Retry.OnExpectedValue(() => Api.GetMasterJsonVersion(out version),
                ReturnCode.GATEWAY_EMPTY_RESPONSE, 2, 1);
            onlineVersion = version;
        }
        
        // The new record's DownloadDate is the current UTC time from the JsonStorage default,
        // which later drives the five-minute freshness check.
        masterJsonStorage = new JsonStorage("MasterJson", downloadedMasterJson, onlineVersion.Value);
        // A downloaded but empty string is reported as TELVIRIX_ERROR.
        if (!string.IsNullOrEmpty(masterJsonStorage.Content)) return ReturnCode.Ok;
        
        Logger.Error("MasterJson is empty");
        return ReturnCode.TELVIRIX_ERROR;
    }
    
    /// <summary>
    /// Chooses between the stored copy and a fresh download by age and version. Example: a copy
    /// saved two minutes ago is returned with Ok and no network call. A copy at version 3 when the
    /// API reports 4 triggers a download. If the API also reports 3, the stored copy is returned
    /// with the database code.
    /// </summary>
    private ReturnCode GetMasterJsonFromBoth(out JsonStorage? masterJsonStorage)
    {
        ReturnCode rc;
        ReturnCode dbRc = GetMasterJsonFromDb(out var dbMasterJsonStorage);
        
        if (dbRc.IsOk() && dbMasterJsonStorage != null)
        {
            // Check if data is under 5 minutes, don't check online version
            if ((DateTime.UtcNow - dbMasterJsonStorage.DownloadDate).TotalMinutes < 5)
            {
                masterJsonStorage = dbMasterJsonStorage;
                return ReturnCode.Ok;
            }
        }
        
        // we want online data
        int onlineMasterJsonVersion = 0;
        // The code of this request is ignored. On failure onlineMasterJsonVersion stays 0, so any
        // stored copy with version 0 or more is kept, and only a missing copy triggers a download.
        Retry.OnExpectedValue(() =>
            Api.GetMasterJsonVersion(out onlineMasterJsonVersion), ReturnCode.GATEWAY_EMPTY_RESPONSE, 2, 1);
        
        if (dbMasterJsonStorage == null || onlineMasterJsonVersion > dbMasterJsonStorage.Version)
        {
            Logger.Info("MasterJson is missing or out of date");
            ReturnCode onlineRc = GetMasterJsonFromApi(out masterJsonStorage, onlineMasterJsonVersion);
            // A successful download wins. A failed download is returned only when the database
            // lookup also errored; otherwise control falls through to the stored copy, replacing
            // whatever the failed download left in the output.
            if (onlineRc.IsOk()) return onlineRc;
            if (dbRc.IsError()) return onlineRc;
        }

        masterJsonStorage = dbMasterJsonStorage;
        return dbRc;
    }
    
    /// <summary>
    /// Writes the record under its Name key. An error code from the collection is cast to
    /// ReturnCode; anything else becomes Ok.
    /// </summary>
    private ReturnCode AddOrUpdateMasterJson(JsonStorage? masterJsonStorage)
    {
        using var db = new TELVIRIXDatabase(TelvirixConfiguration.CredentialManager);
        var rc = db.JsonStorages.AddOrUpdate(masterJsonStorage);
        if (rc.IsError()) return (ReturnCode)rc;
        return ReturnCode.Ok;
    }

    /// <summary>
    /// Turns the master JSON text into the list of per-title data models. Malformed JSON maps to
    /// API_CONTENT_INVALID_JSON. Any other exception, including the ArgumentNullException thrown
    /// for a null string, maps to TELVIRIX_ERROR. The output stays null in both failure cases.
    /// </summary>
    private static ReturnCode DeserializeMasterJson(out List<GameDataModel>? gameDataModels, string? masterJson)
    {
        gameDataModels = null;
        try
        {
            Logger.Info("Deserializing MasterJson");
            gameDataModels = JsonSerializer.Deserialize<List<GameDataModel>>(masterJson!, SerializationOptions);
        }
        catch (JsonException e)
        {
            Logger.Error("Problem while deserializing MasterJson:");
            Logger.Error(e.Message);
            return ReturnCode.API_CONTENT_INVALID_JSON;
        }
        catch (Exception e)
        {
            Logger.Error("Unknown error while deserializing Master json:");
            Logger.Error(e.Message);
            return ReturnCode.TELVIRIX_ERROR;
        }
        return ReturnCode.Ok;
    }

    #endregion

    #region All Games

    /// <summary>
    /// Used in ForceOffline mode and as the fallback in GetAllGamesFromBoth. The merged list is
    /// saved here before returning, so on success the caller sees the save's code, Ok or
    /// DB_GAMES_NOT_UPDATED.
    /// </summary>
    private ReturnCode GetAllGamesFromDb(out List<Game> gamesList)
    {
        using (var db = new TELVIRIXDatabase(TelvirixConfiguration.CredentialManager))
        {
            // This list is replaced by the merge result below; the merge looks stored games up one
            // by one instead.
            gamesList = db.Games.GetAll().ToList();
        }

        // The master JSON is obtained through GetMasterJson, which goes through the DownloadMode
        // dispatcher again. An error or a missing model list is reported as DB_ERROR.
        var rc = GetAllGameDataModels(out var gameDataModels);
        if (rc.IsError() || gameDataModels == null) return ReturnCode.DB_ERROR;

        rc = MergeGameDataModelsWithGames(out gamesList, gameDataModels);
        if (!rc.IsError()) return AddOrUpdateGames(gamesList);
        return rc;
    }

    /// <summary>
    /// Builds games from the master JSON. When that JSON came from the local copy, it returns
    /// USING_OFFLINE_DATA and skips the merge. gamesList then stays null despite its non-nullable
    /// type, so callers must check the code and the list before using it.
    /// </summary>
    private ReturnCode GetAllGamesFromApi(out List<Game> gamesList)
    {
        gamesList = null!;
        
        var rc = GetAllGameDataModels(out var gameDataModels);
        if (rc.IsError() || gameDataModels == null) return rc;
        
        if (!rc.Is(ReturnCode.USING_OFFLINE_DATA))
            return MergeGameDataModelsWithGames(out gamesList, gameDataModels);

        return rc;
    }
    
    /// <summary>
    /// Tries the API first. If the API errors, the database path is tried, and its result is
    /// returned only when Ok; otherwise the API error is returned. gamesList holds whatever the
    /// last attempt produced.
    /// </summary>
    private ReturnCode GetAllGamesFromBoth(out List<Game> gamesList)
    {
        var onlineRc = GetAllGamesFromApi(out gamesList);
        if (!onlineRc.IsError()) return onlineRc;
        
        var dbRc = GetAllGamesFromDb(out gamesList);
        if (dbRc.IsOk()) return dbRc;
        
        return onlineRc;
    }
    
    /// <summary>
    /// Uses one connection for the whole loop. A stored title is updated in place, so its Detected
    /// flag and detection status survive; an unknown title becomes a new Game. Nothing is saved
    /// here. Example: models for titles 10 and 20 with only 10 stored yield the stored 10 refreshed
    /// plus a new 20.
    /// </summary>
    private ReturnCode MergeGameDataModelsWithGames(out List<Game> gamesList, IEnumerable<GameDataModel> gameDataModels)
    {
        gamesList = [];

        using var db = new TELVIRIXDatabase(TelvirixConfiguration.CredentialManager);
        foreach (var gameDataModel in gameDataModels)
        {
            var rc = db.Games.Get(out var game, gameDataModel.TitleId);
            if (rc.IsOk())
            {
                Converter.UpdateDbFromApi(ref game, gameDataModel);
            }
            else
            {
                game = Converter.ConvertApiToDb(gameDataModel);
            }
            gamesList.Add(game);
        }
        return ReturnCode.Ok;
    }
    
    /// <summary>
    /// Chains GetMasterJson and DeserializeMasterJson. A deserialization error takes precedence.
    /// Otherwise USING_OFFLINE_DATA from the master JSON is passed on, and Ok is returned for
    /// downloaded data.
    /// </summary>
    private ReturnCode GetAllGameDataModels(out List<GameDataModel> gameDataModels)
    {
        gameDataModels = [];
        
        var rc = GetMasterJson(out var masterJson);
        if (rc.IsError() || masterJson == null) return rc;
        var rc2 = DeserializeMasterJson(out gameDataModels, masterJson);
        if (rc2.IsError()) return rc2;
        
        if (rc.Is(ReturnCode.USING_OFFLINE_DATA))
            return ReturnCode.USING_OFFLINE_DATA;
        return rc2;
    }

    /// <summary>
    /// Counts the saves that did not error. Example: 3 games with 1 success give Ok, while 3
    /// failures give DB_GAMES_NOT_UPDATED. An empty list also gives DB_GAMES_NOT_UPDATED, because
    /// the count starts at 0.
    /// </summary>
    internal ReturnCode AddOrUpdateGames(List<Game> games)
    {
        using var db = new TELVIRIXDatabase(TelvirixConfiguration.CredentialManager);
        int addedGames = games.Count;

        foreach (var game in games)
        {
            var rc = db.Games.AddOrUpdate(game);
            if (rc.IsError())
                addedGames--;
        }
        
        if (addedGames <= 0)
            return ReturnCode.DB_GAMES_NOT_UPDATED;
        return ReturnCode.Ok;
    }

    #endregion

    #region Single Game

    /// <summary>
    /// Malformed JSON maps to API_CONTENT_INVALID_TITLE_JSON and any other exception to
    /// TELVIRIX_ERROR; in both cases the output stays null.
    /// </summary>
    private ReturnCode DeserializeTitleJson(out GameDataModel? gameDataModel, string? titleJson)
    {
        gameDataModel = null;
        Logger.Info("Deserializing TitleJson to GameDataModel");
        
        try
        {
            gameDataModel = JsonSerializer.Deserialize<GameDataModel>(titleJson!, SerializationOptions);
            return ReturnCode.Ok;
        }
        catch (JsonException e)
        {
            Logger.Error("Problem with deserializing title json:");
            Logger.Error(e.Message);
            return ReturnCode.API_CONTENT_INVALID_TITLE_JSON;
        }
        catch (Exception e)
        {
            Logger.Error("Unknown error while deserializing title json:");
            Logger.Error(e.Message);
            return ReturnCode.TELVIRIX_ERROR;
        }
    }
    
    /// <summary>
    /// Downloads one title's JSON. An empty body returns the download code, which may not be an
    /// error, with a null model, so callers check the model as well as the code.
    /// </summary>
    internal ReturnCode GetGameDataModelFromApi(out GameDataModel? gameDataModel, int titleId)
    {
        gameDataModel = null;
        string? titleJson = null;
        var rc = Retry.OnExpectedValue(() => Api.GetTitleJson(out titleJson, titleId),
            ReturnCode.GATEWAY_EMPTY_RESPONSE, 2, 1);
        if (rc.IsError() || string.IsNullOrEmpty(titleJson)) return rc;

        return DeserializeTitleJson(out gameDataModel, titleJson);
    }

    /// <summary>
    /// Offline lookup of one title. It deserializes the whole stored master JSON and takes the
    /// first model with a matching TitleId. The result is USING_OFFLINE_DATA, or DB_GAME_NOT_FOUND
    /// when no model matches.
    /// </summary>
    internal ReturnCode GetGameDataModelFromDb(out GameDataModel? gameDataModel, int titleId)
    {
        gameDataModel = null;
        
        var masterJsonRc = GetMasterJsonFromDb(out var masterJsonStorage);
        if (masterJsonRc.IsError() || masterJsonStorage == null) return masterJsonRc;
        var deserializeRc = DeserializeMasterJson(out var gameDataModels, masterJsonStorage.Content);
        if (deserializeRc.IsError() || gameDataModels == null) return deserializeRc;

        gameDataModel = gameDataModels.Find(s => s.TitleId == titleId);
        if (gameDataModel == null)
            return ReturnCode.DB_GAME_NOT_FOUND;

        return ReturnCode.USING_OFFLINE_DATA;
    }

    /// <summary>
    /// Prefers the stored Game row, which keeps its detection data. A Game is built from the stored
    /// master JSON only when that lookup errors. Both successful paths return USING_OFFLINE_DATA,
    /// and neither saves the result.
    /// </summary>
    private ReturnCode GetGameFromDb(out Game? game, int titleId)
    {
        ReturnCode rc;
        using (var db = new TELVIRIXDatabase(TelvirixConfiguration.CredentialManager))
        {
            rc = (ReturnCode)db.Games.Get(out game, titleId);
        }

        if (!rc.IsError()) return ReturnCode.USING_OFFLINE_DATA;

        rc = GetGameDataModelFromDb(out var gameDataModel, titleId);
        if (rc.IsError() || gameDataModel == null) return rc;
        game = Converter.ConvertApiToDb(gameDataModel);
            
        return ReturnCode.USING_OFFLINE_DATA;
    }

    /// <summary>
    /// Downloads the title's model and merges it with any stored row; a missing model or an error
    /// code stops before the merge.
    /// </summary>
    private ReturnCode GetGameFromApi(out Game? game, int titleId)
    {
        game = null;
        ReturnCode rc;
        rc = GetGameDataModelFromApi(out var gameDataModel, titleId);
        if (rc.IsError() || gameDataModel == null) return rc;
        
        return MergeGameDataModelWithGame(out game, gameDataModel);
    }

    /// <summary>
    /// If the API errors, the database result is used only when it is Ok. Otherwise the API error
    /// is returned, with game holding whatever the database attempt left.
    /// </summary>
    private ReturnCode GetGameFromBoth(out Game? game, int titleId)
    {
        var rc = GetGameFromApi(out game, titleId);
        if (!rc.IsError()) return rc;

        var rc2 = GetGameFromDb(out game, titleId);
        if (!rc2.IsOk()) return rc;

        return rc2;
    }

    /// <summary>
    /// Single-title counterpart of MergeGameDataModelsWithGames: it refreshes a stored row or
    /// creates a new Game, saves nothing and always returns Ok.
    /// </summary>
    private ReturnCode MergeGameDataModelWithGame(out Game? game, GameDataModel gameDataModel)
    {
        using var db = new TELVIRIXDatabase(TelvirixConfiguration.CredentialManager);
        game = null;
        
        var rc = db.Games.Get(out game, gameDataModel.TitleId);
        if (rc.IsOk() && !rc.Is(ReturnCode.DB_GAME_NOT_FOUND))
        {
            Converter.UpdateDbFromApi(ref game, gameDataModel);
        }
        else
        {
            game = Converter.ConvertApiToDb(gameDataModel);
        }
        return ReturnCode.Ok;
    }

    /// <summary>
    /// Passes the collection's save code straight through as a ReturnCode.
    /// </summary>
    private ReturnCode AddOrUpdateGame(Game? game)
    {
        using var db = new TELVIRIXDatabase(TelvirixConfiguration.CredentialManager);
        return (ReturnCode)db.Games.AddOrUpdate(game);
    }

    #endregion

    #region Universal
    
    /// <summary>
    /// Custom delegates are needed because Func cannot declare out parameters; the second form adds
    /// a contravariant parameter that is passed through.
    /// </summary>
    private delegate ReturnCode GetFunc<TReturnType>(out TReturnType? returnValue);
    private delegate ReturnCode GetFunc<TReturnType, in TParam>(out TReturnType? returnValue, TParam param);
    
    /// <summary>
    /// Normal runs the combined strategy, then saves and returns the save's code. ForceDownload
    /// runs the API strategy and saves unless it reports USING_OFFLINE_DATA; in that case the value
    /// is discarded and GATEWAY_UNAVAILABLE is returned. ForceOffline runs the database strategy
    /// with no save. Any other mode gives TELVIRIX_ERROR. An error code or a null value skips the
    /// save.
    /// </summary>
    private ReturnCode Get<TReturn>(out TReturn? returnValue, GetFunc<TReturn> getFromApi,
        GetFunc<TReturn> getFromDb, GetFunc<TReturn> getFromBoth,
        Func<TReturn?, ReturnCode> updateDb)
    {
        switch (TelvirixConfiguration.DownloadMode)
        {
            case TelvirixConfiguration.DownloadOption.Normal:
                var normalRc = getFromBoth(out returnValue);
                if (normalRc.IsError() || returnValue == null) return normalRc;
                return updateDb(returnValue);
            case TelvirixConfiguration.DownloadOption.ForceDownload:
                var forceDownloadRc = getFromApi(out returnValue);
                if (forceDownloadRc.IsError() || returnValue == null) return forceDownloadRc;
                if (!forceDownloadRc.Is(ReturnCode.USING_OFFLINE_DATA)) return updateDb(returnValue);
                returnValue = default;
                return ReturnCode.GATEWAY_UNAVAILABLE;
            case TelvirixConfiguration.DownloadOption.ForceOffline:
                return getFromDb(out returnValue);
            default:
                returnValue = default;
                return ReturnCode.TELVIRIX_ERROR;
        }
    }
    
    /// <summary>
    /// Same mode handling as the overload above, with param forwarded to each strategy. In Normal
    /// mode it returns the strategy's code unless the save errors.
    /// </summary>
    private ReturnCode Get<TReturn, TParam>(out TReturn? returnValue, TParam param, GetFunc<TReturn, TParam> getFromApi,
        GetFunc<TReturn, TParam> getFromDb, GetFunc<TReturn, TParam> getFromBoth,
        Func<TReturn?, ReturnCode> updateDb)
    {
        switch (TelvirixConfiguration.DownloadMode)
        {
            case TelvirixConfiguration.DownloadOption.Normal:
                var normalRc = getFromBoth(out returnValue, param);
                if (normalRc.IsError() || returnValue == null) return normalRc;
                // Saving a game read from offline data keeps the USING_OFFLINE_DATA code the manager looks for
                var updateRc = updateDb(returnValue);
                return updateRc.IsError() ? updateRc : normalRc;
            case TelvirixConfiguration.DownloadOption.ForceDownload:
                var forceDownloadRc = getFromApi(out returnValue, param);
                if (forceDownloadRc.IsError() || returnValue == null) return forceDownloadRc;
                if (!forceDownloadRc.Is(ReturnCode.USING_OFFLINE_DATA)) return updateDb(returnValue);
                returnValue = default;
                return ReturnCode.GATEWAY_UNAVAILABLE;
            case TelvirixConfiguration.DownloadOption.ForceOffline:
                return getFromDb(out returnValue, param);
            default:
                returnValue = default;
                return ReturnCode.TELVIRIX_ERROR;
        }
    }
    #endregion
}
