/*
 * One startup argument entry for a game: starter id, priority, argument text, detection
 * restriction ids and extra text; none default to null.
 */
namespace TELVIRIX.Data.ApiConnection;

public class GameStartupArgument
{
    public int StarterId { get; set; }

    public int Priority { get; set; }

    public string Arguments { get; set; } = string.Empty;

    public int[] DetectionRestriction { get; set; } = [];

    public string Other { get; set; } = string.Empty;
}
