/*
 * One way to detect a title: an action id, its priority and its argument string.
 */
namespace TELVIRIX.Data.Database.Models;

internal class TelvirixGameDetection
{
    public int ActionId { get; set; }
    public int Priority { get; set; }
    public string Arguments { get; set; } = string.Empty;
}
