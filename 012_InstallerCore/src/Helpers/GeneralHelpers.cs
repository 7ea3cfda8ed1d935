using System.Globalization;

namespace Installer.Core.Helpers
{
    /// <summary>
    /// Small parsing and date helpers.
    /// </summary>
    public static class GeneralHelpers
    {
        public static bool TryParseIntNoOutput(string? value) => int.TryParse(value, out _);

        public static bool TryParseGuidNoOutput(string? value) => Guid.TryParse(value, out _);

        /// <summary>The local date and time as text for the log, e.g. 2024-05-01 13:45:10.</summary>
        public static string GetCurrentDateTime() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }
}
