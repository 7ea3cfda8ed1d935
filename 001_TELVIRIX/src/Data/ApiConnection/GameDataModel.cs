/*
 * Holds one game's record: title id, name, status and type codes, plus detection actions and
 * startup arguments, whose lists start empty rather than null.
 */
using System.Collections.Generic;

namespace TELVIRIX.Data.ApiConnection;

public class GameDataModel
{
    public int TitleId { get; set; }

    public string Name { get; set; } = string.Empty;

    public int TELVIRIXStatus { get; set; }

    public int AppType { get; set; }

    public List<GameDetectionActions> DetectionActions { get; set; } = [];

    public List<GameStartupArgument> StartupArguments { get; set; } = [];
}
