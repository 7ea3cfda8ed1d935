namespace TELVIRIX.Detection;

internal static partial class Common
{
    /// <summary>
    ///     In the detectors <c>Common</c> names this class, so their <c>Common.Logger</c> calls come here and go on to
    ///     <see cref="TELVIRIX.Common.Logger"/>.
    /// </summary>
    internal static class Logger
    {
        internal static void Info(string message) => TELVIRIX.Common.Logger.Info(message);
        internal static void Verbose(string message) => TELVIRIX.Common.Logger.Verbose(message);
        internal static void Warning(string message) => TELVIRIX.Common.Logger.Warning(message);
        internal static void Error(string message) => TELVIRIX.Common.Logger.Error(message);
    }
}
