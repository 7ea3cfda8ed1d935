using System.Globalization;

namespace Installer.Core.Helpers
{
    /// <summary>
    /// String checks used by the INF model and the readers.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>Whether the text is a hexadecimal number (without a 0x prefix).</summary>
        public static bool TryParseHexNoOutput(this string value) =>
            int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _);

        /// <summary>Whether the path has the extension (e.g. ".inf"), ignoring case.</summary>
        public static bool IsCorrectExtenstion(this string path, string extension) =>
            string.Equals(Path.GetExtension(path), extension, StringComparison.OrdinalIgnoreCase);
    }
}
