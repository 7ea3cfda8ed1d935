/*
 * Holds a display mode's width, height, colour depth and frame rate, parsed from an x-separated
 * code. Equality compares all four fields, and ToString formats them with invariant culture.
 */
using System.Globalization;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models;

public class DisplaySetting
{
    public DisplaySetting()
    {
    }

    public DisplaySetting(string? code)
    {
        // A null code skips decoding, leaving all four fields at zero.
        if (code != null) DecodeSetting(code);
    }

    public int Width { get; set; }
    public int Height { get; set; }
    public short BitsPerPixel { get; set; }
    public int FrameRate { get; set; }

    public override bool Equals(object? obj)
    {
        // The exact runtime type must match, so a subclass instance never equals a base instance.
        if (obj?.GetType() == GetType())
        {
            var x = obj as DisplaySetting;

            if (x is not null)
                if (Width.Equals(x.Width))
                    if (Height.Equals(x.Height))
                        if (BitsPerPixel.Equals(x.BitsPerPixel))
                            if (FrameRate.Equals(x.FrameRate))
                                return true;
        }

        return false;
    }

    public override string ToString()
    {
        var widthString = Width.ToString(CultureInfo.InvariantCulture);
        var heightString = Height.ToString(CultureInfo.InvariantCulture);
        var bppString = BitsPerPixel.ToString(CultureInfo.InvariantCulture);
        var fpsString = FrameRate.ToString(CultureInfo.InvariantCulture);

        return $"Width = {widthString}, Height = {heightString}, BitsPerPixel = {bppString}, FrameRate = {fpsString}";
    }

    private void DecodeSetting(string code)
    {
        try
        {
            // A blank code throws here and is caught and logged below, so the fields stay zero.
            if (string.IsNullOrWhiteSpace(code))
                throw new ArgumentNullException(nameof(code));

            var regexSplipOptions = StringSplitOptions.RemoveEmptyEntries;
            // Splitting is on lowercase x only. With empty parts removed, "1920x1080x32x60" and
            // "1920xx1080x32x60" both give four parts.
            var values = code.Split('x', regexSplipOptions);

            // Any other part count leaves every field at zero, and a part that fails to parse
            // leaves just that field at zero.
            if (values.Length is 4)
            {
                if (int.TryParse(values[0], out var width))
                    Width = width;
                if (int.TryParse(values[1], out var height))
                    Height = height;
                // A depth above 32767 throws OverflowException, which is logged. Width and height
                // already set stay set, and FrameRate is not parsed.
                if (int.TryParse(values[2], out var bitsPerPixel))
                    BitsPerPixel = checked((short)bitsPerPixel);
                if (int.TryParse(values[3], out var frameRate))
                    FrameRate = frameRate;
            }
        }
        catch (Exception exception)
        {
            Logger.Exception(exception);
        }
    }
}
