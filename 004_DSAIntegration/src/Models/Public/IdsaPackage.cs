/*
 * Immutable package record built from an AvailableUpdate, with every nullable source field
 * replaced by a default.
 */
namespace DSAIntegration.Models.Public;
public record IdsaPackage
{
    public required uint Id { get; init; }
    public required List<IdsaDevice> Devices { get; init; }
    public required string Name { get; init; }
    public required string Version { get; init; }
    public required DateTime ReleaseDate { get; init; }
    public required long FileSize { get; init; }
    public required string ShortDescription { get; init; }
    public required string LongDescription { get; init; }
    public required bool IsDownloaded { get; init; }
    /// <summary>
    /// Computed inverse of IsDownloaded, never stored separately.
    /// </summary>
    public bool IsNotDownloaded => !IsDownloaded;
    public required bool IsBeta { get; init; }

    public static IdsaPackage FromAvailableUpdate(DSAClientCommon.Models.AvailableUpdate availableUpdate)
    {
        // A missing or unparseable date leaves releaseDate at default(DateTime), which is
        // DateTime.MinValue, rather than failing.
        _ = DateTime.TryParse(availableUpdate.ReleaseDate, out var releaseDate);

        // Null source values become 0, empty strings or false, and Devices always starts empty.
        // Example: a null Id and a null PreviouslyDownloaded give Id 0 and IsDownloaded false.
        var result = new IdsaPackage()
        {
            Id = (uint)(availableUpdate.Id ?? 0),
            Devices = [],
            Name = availableUpdate.Name ?? string.Empty,
            Version = availableUpdate.Version ?? string.Empty,
            ReleaseDate = releaseDate,
            FileSize = availableUpdate.FileSize ?? 0,
            ShortDescription = availableUpdate.Description ?? string.Empty,
            LongDescription = availableUpdate.LongDescription ?? string.Empty,
            IsDownloaded = availableUpdate.PreviouslyDownloaded ?? false,
            IsBeta = availableUpdate.IsBeta ?? false
        };

        return result;
    }
}
