/*
 * One startup option for a title, filled by Converter from API data; its strings and list default
 * to empty.
 */
namespace TELVIRIX.Data.Database.Models;

public class TelvirixGameStartupArgument
{
    public int? StarterId { get; set; }
    public int Priority { get; set; }
    public string Arguments { get; set; } = string.Empty;
    public List<int> DetectionRestriction { get; set; } = new();
    public string Other { get; set; } = string.Empty;
}
