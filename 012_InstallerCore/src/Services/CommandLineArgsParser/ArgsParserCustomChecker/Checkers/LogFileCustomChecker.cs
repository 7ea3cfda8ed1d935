/*
 * Validates the two log-file paths a user can pass: one through the report switch and one inside
 * the update-package mode value written as LOGFILE=path. Both paths must first have a .log, .txt
 * or .tmp extension, and only then must pass the injected location check. The first failing check
 * stores its localized message in a field, and GenerateMessageOnError returns that field.
 * GenerateMessageOnError is therefore meaningful only after IsParsingSuccessful has returned
 * false.
 */
using Installer.Core.Resources.Languages;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserCustomChecker.Abstractions;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;
using Installer.Core.Services.Security.PathSecureLocationChecker;

namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserCustomChecker.Checkers
{
    public class LogFileCustomChecker : ICustomParserChecker
    {
        private readonly IPathSecureLocationChecker _pathSecureLocationChecker;
        /// <summary>
        /// Starts empty and is overwritten by whichever check fails. It is never cleared, so after
        /// a later successful call it still holds the earlier message.
        /// </summary>
        private string _errorMessage = string.Empty;

        public LogFileCustomChecker(IPathSecureLocationChecker pathSecureLocationChecker)
        {
            _pathSecureLocationChecker = pathSecureLocationChecker;
        }

        public bool IsParsingSuccessful(Switches switches, ICollection<string> rawArgs)
        {
            if (switches == null)
            {
                throw new ArgumentNullException(nameof(switches));
            }

            // The && short-circuits, so the location check runs only when both extensions are
            // valid. A path with a bad extension reports the format error and never reaches
            // IsSafeLocation.
            return CheckAdditionalLogFilePathsFormat(switches) && CheckAdditionalLogFilePathsLocation(switches);
        }

        public string GenerateMessageOnError()
        {
            return _errorMessage;
        }

#pragma warning disable S1199 // Nested block of code
        /// <summary>
        /// Path.GetExtension returns only the last extension with its dot, so "run.log.bak" fails
        /// while "C:\logs\run.TXT" passes.
        /// </summary>
        private static bool IsLogFileFormatValid(string filePath)
        {
            return
                Path.GetExtension(filePath).Equals(".log", StringComparison.OrdinalIgnoreCase) ||
                Path.GetExtension(filePath).Equals(".txt", StringComparison.OrdinalIgnoreCase) ||
                Path.GetExtension(filePath).Equals(".tmp", StringComparison.OrdinalIgnoreCase);
        }
#pragma warning restore S1199 // Nested block of code

        /// <summary>
        /// Example: LOGFILE="C:\logs\mup.log" splits on '=' into two parts, and the second part
        /// loses its quotes to give C:\logs\mup.log. The result is the text between the first and
        /// any second '='. A value that does not start with LOGFILE, or that has no '=', yields
        /// null, and the callers treat null as no path.
        /// </summary>
        private static string? GetAdditionalMupLogFilePath(string? specialModeStr)
        {
            if (specialModeStr?.StartsWith("LOGFILE", StringComparison.OrdinalIgnoreCase) == true)
            {
                const char eqSymbol = '=';
                var mupModeSplitted = specialModeStr.Split(eqSymbol);
                if (mupModeSplitted.Length >= 2)
                {
                    return mupModeSplitted[1].Replace("\"", string.Empty, StringComparison.Ordinal);
                }
            }

            return null;
        }

        /// <summary>
        /// Checks the report path first and then the LOGFILE path. A null path is skipped, so a
        /// command line without either switch passes.
        /// </summary>
        private bool CheckAdditionalLogFilePathsFormat(Switches switches)
        {
            string errorMessage = Lang.CommandLineParser_LogFilePathInvalidFormatError;

            string? report = switches.Report;
            if (report != null && !IsLogFileFormatValid(report))
            {
                _errorMessage = errorMessage;
                return false;
            }

            string? specialMupModeLogFilePath = GetAdditionalMupLogFilePath(switches.SpecialMupMode);

            if (specialMupModeLogFilePath != null && !IsLogFileFormatValid(specialMupModeLogFilePath))
            {
                _errorMessage = errorMessage;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs only after both formats passed. It uses the same order and null handling as the
        /// format check, but reports the location message instead.
        /// </summary>
        private bool CheckAdditionalLogFilePathsLocation(Switches switches)
        {
            string errorMessage = Lang.CommandLineParser_LogFilePathInvalidLocationError;

            string? report = switches.Report;
            if (report != null && !_pathSecureLocationChecker.IsSafeLocation(report))
            {
                _errorMessage = errorMessage;
                return false;
            }

            string? specialMupModeLogFilePath = GetAdditionalMupLogFilePath(switches.SpecialMupMode);

            if (specialMupModeLogFilePath != null && !_pathSecureLocationChecker.IsSafeLocation(specialMupModeLogFilePath))
            {
                _errorMessage = errorMessage;
                return false;
            }

            return true;
        }
    }
}
