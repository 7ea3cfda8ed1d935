/*
 * The arguments each detector parses its action's argument string into.
 */
namespace TELVIRIX.Detection.Detectors;

/// <summary>
/// Each field a detector does not fill keeps its default, which is null for every string field
/// here, since these are structs.
/// </summary>
internal struct DefaultInstallPathDetectorArgs { public string ExePath; }

internal struct RegkeyPathDetectorArgs { public string Key; public string Value; public string ExePath; }

/// <summary>
/// AppId is nullable, so a missing Steam id stays null instead of turning into 0.
/// </summary>
internal struct SteamDetectorArgs { public int? AppId; public string ExePath; }

internal struct ProgramsAndFeaturesDetectorArgs { public string Key; public string ExePath; }

internal struct ProgramsAndFeaturesSearchDetectorArgs { public string Publisher; public string AppName; public string ExePath; }

internal struct UbisoftConnectDetectorArgs { public string RegistryAppId; public string ExePath; }

internal struct EAAppDetectorArgs { public string AppName; public string ExePath; }

/// <summary>
/// GogDetectorArgs, WindowsGameModeDetectorArgs and UL3DMarkBenchmarkDetectorArgs carry one field
/// each and no ExePath.
/// </summary>
internal struct GogDetectorArgs { public string ProductId; }

internal struct WargamingDetectorArgs { public string AppName; public string ExePath; }

internal struct WindowsGameModeDetectorArgs { public string GameGuid; }

internal struct EpicGamesDetectorArgs { public string AppName; public string ExePath; }

internal struct UL3DMarkBenchmarkDetectorArgs { public string ExeRelativePath; }
