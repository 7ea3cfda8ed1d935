/*
 * Detection outcome for a stored game: the matching action, executable and cover paths, icon bytes
 * and startup arguments.
 */
namespace TELVIRIX.Data.Database.Models;

internal class TelvirixGameDetectionStatus
{
    public TelvirixGameDetection? DetectedByAction { get; set; }
    public string? ExecutableLocation { get; set; }
    public string? CoverImageLocation { get; set; }
    public byte[]? IconBitmap { get; set; }
    public List<TelvirixGameStartupArgument>? StartupArguments { get; set; }
}
