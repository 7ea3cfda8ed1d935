/*
 * Public entry point that turns the library's data and detection services into status codes. Each
 * constructor builds or receives an TelvirixConfiguration and then makes sure the storage folder and a
 * seeded database exist. Each call creates a fresh ApiDataProvider and Detector from that shared
 * configuration. Game data is fetched first, which may switch the manager into offline mode;
 * detection runs next, and the detected list is then read back. Failures come back as IntPtr codes
 * rather than exceptions, and unexpected exceptions are logged and turned into UNKNOWN_ERROR. The
 * only state kept between calls is the configuration and the offline flag.
 */
using TELVIRIX.Common;
using TELVIRIX.Data;
using TELVIRIX.Data.Database;
using TELVIRIX.Detection;
using TELVIRIX.Exceptions;
using TELVIRIX.Extensions;
using TELVIRIX.IO;
using Detector = TELVIRIX.Detection.Detector;

namespace TELVIRIX;

public class TELVIRIXManager
{
    private TelvirixConfiguration TELVIRIXConfiguration { get; }

    /// <summary>
    /// Null means no game lookup has yet reported offline data; CheckOrUpdateGame is the only code
    /// that assigns it.
    /// </summary>
    private bool? _usingOfflineData;
    private bool UsingOfflineData
    {
        get
        {
            // Until a lookup sets the flag, offline mode is judged from configuration alone:
            // ForceOffline means true, any other download mode means false.
            if (_usingOfflineData is null)
            {
                return TELVIRIXConfiguration.DownloadMode == TelvirixConfiguration.DownloadOption.ForceOffline;
            }

            return (bool)_usingOfflineData;
        }
        set => _usingOfflineData = value;
    }

    /// <summary>
    /// TELVIRIXManager Constructor
    /// </summary>
    /// <param name="targetEnvironment">API environment to use</param>
    public TELVIRIXManager(TELVIRIXEnvironment targetEnvironment = TELVIRIXEnvironment.Prod)
        : this(targetEnvironment, TELVIRIXStorageLocation.AppData) {}

    /// <summary>
    /// TELVIRIXManager Constructor
    /// </summary>
    /// <param name="targetEnvironment">API environment to use</param>
    /// <param name="storageLocation">Storage location to use for TELVIRIX Data</param>
    public TELVIRIXManager(TELVIRIXEnvironment targetEnvironment, TELVIRIXStorageLocation storageLocation = TELVIRIXStorageLocation.AppData)
    {
        TELVIRIXConfiguration = new TelvirixConfiguration(targetEnvironment, storageLocation);
        // Every constructor ends with this call, so the folder and database are in place before
        // any public method runs.
        CreateBasicStructure();
    }
    
    /// <summary>
    /// TELVIRIXManager Constructor
    /// </summary>
    /// <param name="targetEnvironment">API environment to use</param>
    /// <param name="loggerLevel">Logger level to use</param>
    /// <param name="storageLocation">Storage location to use for TELVIRIX Data</param>
    public TELVIRIXManager(TELVIRIXEnvironment targetEnvironment, LoggerLevel loggerLevel, TELVIRIXStorageLocation storageLocation = TELVIRIXStorageLocation.AppData)
    {
        TELVIRIXConfiguration = new TelvirixConfiguration(targetEnvironment, loggerLevel, storageLocation);
        CreateBasicStructure();
    }
    
    /// <summary>
    /// TELVIRIXManager Constructor
    /// </summary>
    /// <param name="telvirixConfiguration">TELVIRIX Configuration</param>
    public TELVIRIXManager(TelvirixConfiguration telvirixConfiguration)
    {
        TELVIRIXConfiguration = telvirixConfiguration;
        CreateBasicStructure();
    }

    /// <summary>
    /// Fetch all supported games from the API.
    /// </summary>
    /// <param name="supportedGames">List of supported games</param>
    /// <returns>ReturnCode</returns>
    public IntPtr ListSupportedGames(out List<GameInfo> supportedGames)
    {
        // Assigned up front so callers get an empty list, never null, on every error path,
        // including the catch.
        supportedGames = [];
        
        try
        {
            ApiDataProvider dataProvider = new ApiDataProvider(TELVIRIXConfiguration);
            IntPtr result = (nint)dataProvider.GetAllGames(out List<Data.Database.Models.Game>? list);

            // A non-error result with a null list is passed back as is, with supportedGames left
            // empty.
            if (result.IsError() || list == null)
            {
                return result;
            }
            
            supportedGames = list.Select(s => new GameInfo(s)).ToList();
            
            return result;
        }
        catch (Exception e)
        {
            // Only the message is logged; the exception type and stack trace are dropped, and the
            // caller sees UNKNOWN_ERROR.
            Logger.Error($"Exception: {e.Message}");
            return new IntPtr((int) ReturnCode.UNKNOWN_ERROR);
        }
    }
    
    /// <summary>
    /// Refreshes the list of detected games unless offline data is forced
    /// </summary>
    /// <returns>ReturnCode</returns>
    public IntPtr UpdateAllAssets()
    {
        try
        {
            Logger.Info($"Updating all TELVIRIX assets.");

            // This reads the configured download mode, not the runtime offline flag, so a manager
            // that fell back to offline data still goes on to refresh.
            if (TELVIRIXConfiguration.DownloadMode == TelvirixConfiguration.DownloadOption.ForceOffline)
            {
                return new IntPtr((int) ReturnCode.USING_OFFLINE_DATA);
            }
            
            // The refresh amounts to re-reading the detected games; any error code from it is
            // replaced by UPDATE_FAILED, so the specific cause is not passed on.
            IntPtr detectResult = ListDetectedGames(out _);
            
            if (detectResult.IsError())
            {
                return new IntPtr((int) ReturnCode.UPDATE_FAILED);
            }
            
            return new IntPtr((int) ReturnCode.OK);
        }
        catch (Exception e)
        {
            Logger.Error($"Exception: {e.Message}");
            return new IntPtr((int) ReturnCode.UNKNOWN_ERROR);
        }
    }

    /// <summary>
    /// Create TELVIRIX Folder and its database if not exists
    /// </summary>
    private void CreateBasicStructure()
    {
        Storage.CreateDirIfNotExists(TELVIRIXConfiguration.StorageDirPath);
        
        InitializeDbIfNotExists();
    }
    
    /// <summary>
    /// Initialize First Documents into Database from json file
    /// </summary>
    private void InitializeDbIfNotExists() 
    {
        // Seeding happens only when the database file is absent; an existing database is never
        // overwritten or merged with the bundled data.
        if (File.Exists(TELVIRIXConfiguration.CredentialManager.DbLocation))
        {
            return;
        }
        
        Logger.Info("Initializing TELVIRIX database");
        
        string? masterJson = Detection.OfflineDetectionData.ReadEmbeddedMasterJsonFile();

        // Without embedded master data no database is opened here, so nothing is seeded on this
        // run.
        if (masterJson == null)
        {
            return;
        }
        
        using TELVIRIXDatabase database = new TELVIRIXDatabase(TELVIRIXConfiguration.CredentialManager);
        // The bundled master JSON is added as one JsonStorage document, and the using declaration
        // disposes the database when the method returns.
        database.JsonStorages.Add(Data.Database.Models.JsonStorage.InitialMasterJson(masterJson));
    }

    /// <summary>
    /// Detect Game
    /// </summary>
    /// <param name="id">Game ID to detect</param>
    /// <returns>ReturnCode</returns>
    public IntPtr DetectGame(int id)
    {
        try
        {
            // Fetching the game first has two jobs: it stops early when the lookup fails, and it
            // records whether offline data was used, which DetermineDetectionReturnCode reads
            // later.
            IntPtr checkResult = CheckOrUpdateGame(id);
            
            if (checkResult.IsError())
            {
                return checkResult;
            }
            
            Detector detector = new Detector(TELVIRIXConfiguration);
            IntPtr result = detector.DetectGame(id);
            
            if (result.IsError())
            {
                return result;
            }

            // Its result is discarded; here the call only logs the current detected list.
            VerifyStatuses(out _);
            
            // For example, an OK detection on offline data becomes OFFLINE_COMPLETED, while the
            // same OK online passes through unchanged.
            return DetermineDetectionReturnCode(result);
        }
        catch (Exception e)
        {
            Logger.Error($"Exception: {e.Message}");
            return new IntPtr((int) ReturnCode.UNKNOWN_ERROR);
        }
    }
    
    /// <summary>
    /// Detect Game
    /// </summary>
    /// <param name="id">Game ID to detect</param>
    /// <returns>ReturnCode</returns>
    public IntPtr DetectGame(string id)
    {
        // Convert.ToInt32 turns a null string into 0 and throws FormatException or
        // OverflowException for other non-numeric or out-of-range text; this overload has no catch
        // of its own, so those exceptions reach the caller.
        return DetectGame(Convert.ToInt32(id));
    }
    
    /// <summary>
    /// Detect Game
    /// </summary>
    /// <param name="detectedGame">Detected game</param>
    /// <param name="id">Game ID to detect</param>
    /// <returns>ReturnCode</returns>
    public IntPtr DetectGame(out GameInfo? detectedGame, int id)
    {
        detectedGame = null;
        
        IntPtr result = DetectGame(id);
        
        if (result.IsError())
        {
            return result;
        }
        
        // The full detected list is read back and searched by TitleId; if the game is not in it,
        // detectedGame stays null while the non-error result is still returned.
        ListDetectedGames(out var games);
        
        detectedGame = games.Find(s => s.TitleId == id);

        return result;
    }
    
    /// <summary>
    /// Detect Game with specific detection action
    /// </summary>
    /// <param name="titleId">Game Title ID to detect</param>
    /// <param name="detectionActionId">Detection Action Id</param>
    /// <returns>ReturnCode</returns>
    public IntPtr DetectGameWithSpecificDetectionAction(int titleId, int detectionActionId)
    {
        try
        {
            IntPtr checkResult = CheckOrUpdateGame(titleId);
            
            if (checkResult.IsError())
            {
                return checkResult;
            }
            
            Detector detector = new Detector(TELVIRIXConfiguration);
            // Same sequence as DetectGame(int), except that the detection action id is passed to
            // the detector along with the title.
            IntPtr result = detector.DetectGame(titleId, detectionActionId);
            
            if (result.IsError())
            {
                return result;
            }
            
            VerifyStatuses(out _);
            
            return DetermineDetectionReturnCode(result);
        }
        catch (Exception e)
        {
            Logger.Error($"Exception: {e.Message}");
            return new IntPtr((int) ReturnCode.UNKNOWN_ERROR);
        }
    }
    
    /// <summary>
    /// Confirms the detection of a game
    /// </summary>
    /// <param name="id">ID to confirm</param>
    /// <returns>ReturnCode</returns>
    public IntPtr ConfirmGameDetection(int id)
    {
        try
        {
            IntPtr checkResult = CheckOrUpdateGame(id);
            
            if (checkResult.IsError())
            {
                return checkResult;
            }
            
            Detector detector = new Detector(TELVIRIXConfiguration);
            // Unlike the detection methods, confirmation is not followed by VerifyStatuses, so no
            // detected list is logged here.
            IntPtr result = detector.ConfirmGameDetection(id);
            
            if (result.IsError())
            {
                return result;
            }
            
            return DetermineDetectionReturnCode(result);
        }
        catch (Exception e)
        {
            Logger.Error($"Exception: {e.Message}");
            return new IntPtr((int) ReturnCode.UNKNOWN_ERROR);
        }
    }
    
    /// <summary>
    /// Confirms the detection of a game
    /// </summary>
    /// <param name="id">ID to confirm</param>
    /// <returns>ReturnCode</returns>
    public IntPtr ConfirmGameDetection(string id)
    {
        return ConfirmGameDetection(Convert.ToInt32(id));
    }
    
    /// <summary>
    /// Starts detection of games with supported detection action types
    /// </summary>
    /// <param name="detectedGames">Detected games</param>
    /// <returns>ReturnCode</returns>
    public IntPtr DetectGames(out List<GameInfo> detectedGames)
    {
        detectedGames = [];
        
        // Tracks only whether this run used offline data; unlike the single-game methods it never
        // touches UsingOfflineData.
        bool isOffline = false;
        
        try
        {
            ApiDataProvider dataProvider = new ApiDataProvider(TELVIRIXConfiguration);
            IntPtr result = (nint)dataProvider.GetAllGames(out List<Data.Database.Models.Game>? list);
            
            if (result.IsError() || list == null)
            {
                return result;
            }

            if (result.Is(ReturnCode.USING_OFFLINE_DATA))
            {
                isOffline = true;
            }
            
            Detector detector = new Detector(TELVIRIXConfiguration);
            
            foreach (var game in list)
            {
                // Per-game results are ignored; which games count as detected is decided only by
                // the list read back afterwards.
                detector.DetectGame(game);
            }
            
            result = ListDetectedGames(out detectedGames);
            
            if (result.IsError())
            {
                return result;
            }
            
            // Offline runs return the literal code 2040 instead of OK.
            return isOffline ? new IntPtr(2040) : new IntPtr((int) ReturnCode.OK);
        }
        catch (Exception e)
        {
            Logger.Error($"Exception: {e.Message}");
            return new IntPtr((int) ReturnCode.UNKNOWN_ERROR);
        }
    }
    
    /// <summary>
    /// Starts detection of games with supported detection action types
    /// </summary>
    /// <returns>List of detected games</returns>
    public async IAsyncEnumerable<GameInfo> DetectGamesAsync()
    {
        // There is no try/catch here, so exceptions from the provider or detector end the
        // enumeration and reach the caller.
        ApiDataProvider dataProvider = new ApiDataProvider(TELVIRIXConfiguration);
        IntPtr result = (nint)dataProvider.GetAllGames(out List<Data.Database.Models.Game>? list);
        
        if (result.IsError() || list == null)
        {
            yield break;
        }
        
        Detector detector = new Detector(TELVIRIXConfiguration);
        
        foreach (var game in list)
        {
            // Only games whose detection returned exactly OK are yielded; any other code skips the
            // game silently.
            if (detector.DetectGame(game) != ReturnCode.OK)
            {
                continue;
            }

            // The game is looked up again by TitleId rather than built from the list entry; a null
            // lookup skips it.
            dataProvider.GetGame(out Data.Database.Models.Game? targetGame, game.TitleId);

            if (targetGame == null)
            {
                continue;
            }
            
            yield return new GameInfo(targetGame);
            
            // Awaiting a completed task does not give up control, so the work between items runs
            // synchronously on the consumer's thread.
            await Task.CompletedTask;
        }
    }
    
    /// <summary>
    /// Lists the games that are currently detected
    /// </summary>
    /// <param name="detectedGames">Detected games</param>
    /// <returns>ReturnCode</returns>
    public IntPtr ListDetectedGames(out List<GameInfo> detectedGames)
    {
        try
        {
            // VerifyStatuses does the work; this wrapper only turns exceptions into UNKNOWN_ERROR
            // with an empty list.
            return VerifyStatuses(out detectedGames);
        }
        catch (Exception e)
        {
            detectedGames = [];
            Logger.Error($"Exception: {e.Message}");
            return new IntPtr((int) ReturnCode.UNKNOWN_ERROR);
        }
    }
    
    /// <summary>
    /// Get game name
    /// </summary>
    /// <param name="name">Game Name</param>
    /// <param name="titleId">Game ID</param>
    /// <returns>ReturnCode</returns>
    public IntPtr GetGameName(out string? name, int titleId)
    {
        name = null;
        try
        {
            IntPtr result = GetOrUpdateGame(out Data.Database.Models.Game? game, titleId);

            if (result.IsError())
            {
                return result;
            }
            
            // A non-error lookup can still return no game; that case is reported as
            // GAME_NOT_DETECTED, with name left null.
            if (game != null)
            {
                name = game.TitleName;
            }
            else
            {
                return new IntPtr((int) ReturnCode.GAME_NOT_DETECTED);
            }
        }
        catch (Exception e)
        {
            Logger.Error($"Exception: {e.Message}");
            return new IntPtr((int) ReturnCode.UNKNOWN_ERROR);
        }
        
        return new IntPtr((int) ReturnCode.OK);
    }
    
    /// <summary>
    /// Verify the current status of all detected games
    /// </summary>
    /// <returns>ReturnCode</returns>
    private IntPtr VerifyStatuses(out List<GameInfo> detectedGames)
    {
        detectedGames = [];
        
        ApiDataProvider dataProvider = new ApiDataProvider(TELVIRIXConfiguration);
        IntPtr result = (nint)dataProvider.GetAllDetectedGames(out List<Data.Database.Models.Game>? detectedCli);

        // On an error code, detectedGames stays the empty list assigned above.
        if (result.IsError())
        {
            return result;
        }
        
        // Each detected game is logged as [TitleId] TitleName before being converted.
        Logger.Info($"Detected Games ({detectedCli.Count}) :");
        detectedCli.ForEach(game => Logger.Info($"[{game.TitleId}] {game.TitleName}"));

        detectedGames = detectedCli.Select(s => new GameInfo(s)).ToList();

        return new IntPtr((int) ReturnCode.OK);
    }

    private IntPtr DetermineDetectionReturnCode(IntPtr result)
    {
        // Errors and online results pass through untouched. The mappings below apply only to
        // non-error results on offline data, so GAME_NOT_DETECTED reaches its check only if
        // IsError treats it as a non-error.
        if (result.IsError() || !UsingOfflineData)
        {
            return result;
        }

        if (result.Is(ReturnCode.OK))
        {
            return new IntPtr((int) ReturnCode.OFFLINE_COMPLETED);
        }
        
        if (result.Is(ReturnCode.GAME_NOT_DETECTED))
        {
            return new IntPtr((int) ReturnCode.OFFLINE_NOT_DETECTED);
        }
        
        // Any other non-error code is returned unchanged.
        return result;
    }

    /// <summary>
    /// Attempts to fetch game from API, Json file, or Offline resources, then updates the database if necessary
    /// </summary>
    /// <param name="game">Game to be used in detection</param>
    /// <param name="id">Title ID</param>
    /// <returns>IntPtr</returns>
    private IntPtr GetOrUpdateGame(out Data.Database.Models.Game? game, int id)
    {
        ApiDataProvider dataProvider = new ApiDataProvider(TELVIRIXConfiguration);
        
        // The returned code may be USING_OFFLINE_DATA, which CheckOrUpdateGame turns into the
        // offline flag.
        return (nint)dataProvider.GetGame(out game, id);
    }
    
    /// <summary>
    /// Attempts to fetch game from API, Json file, or Offline resources, then updates the database if necessary
    /// </summary>
    /// <param name="id">Title ID</param>
    /// <returns>IntPtr</returns>
    private IntPtr CheckOrUpdateGame(int id)
    {
        IntPtr result = GetOrUpdateGame(out Data.Database.Models.Game? _, id);
        
        // The flag is only raised here and never cleared, so a later online lookup does not switch
        // the manager back.
        if (result.Is(ReturnCode.USING_OFFLINE_DATA))
        {
            UsingOfflineData = true;
        }

        return result;
    }
}
