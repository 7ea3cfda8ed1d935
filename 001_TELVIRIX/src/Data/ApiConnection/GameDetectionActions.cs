/*
 * One detection action for a game: ids, an argument string and a priority.
 */
namespace TELVIRIX.Data.ApiConnection;

public class GameDetectionActions
{
    public int Id { get; set; }

    public int ActionId { get; set; }

    public string Arguments { get; set; } = string.Empty;

    public int Priority { get; set; }
}
