/*
 * Mutable value record holding what one detection action found: an optional cover image path,
 * optional icon bytes and a list of executable paths.
 */
using TELVIRIX.Common;

namespace TELVIRIX.Detection;

/// <summary>
/// The result(s) from a detection action.
/// </summary>
public record struct DetectionResult
{
    /// <summary>Backing field for cover image location.</summary>
    private string? _coverImageLocation = null;

    /// <summary>Backing field for icon bitmap.</summary>
    private byte[]? _iconBitmap = null;

    /// <summary>Backing field for executable locations.</summary>
    private List<string> _executableLocations = [];

    /// <summary>
    /// The default constructor.
    /// </summary>
    public DetectionResult() {}

    /// <summary>Gets or sets the cover image location.</summary>
    /// <value>The cover image location.</value>
    public string? CoverImageLocation
    {
        get => _coverImageLocation;
        set => _coverImageLocation = value;
    }

    /// <summary>Gets or sets the icon bitmap.</summary>
    /// <value>The icon bitmap.</value>
    public byte[]? IconBitmap
    {
        // Record equality compares the array by reference, so two results whose equal icon bytes
        // sit in different arrays are not equal.
        get => _iconBitmap;
        set => _iconBitmap = value;
    }

    /// <summary>Gets or sets the executable locations.</summary>
    /// <value>The executable locations.</value>
    public List<string> ExecutableLocations
    {
        // A default-constructed result starts with an empty list, but the setter accepts any list,
        // and copies of the struct share the same list instance.
        get => _executableLocations;
        set => _executableLocations = value;
    }
}
