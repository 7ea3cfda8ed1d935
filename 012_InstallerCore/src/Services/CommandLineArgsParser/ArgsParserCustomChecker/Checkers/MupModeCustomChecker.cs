/*
 * Accepts the update-package mode switch when it is absent, or when its value contains
 * EXTRACTDRIVERS or LOGFILE anywhere, ignoring case. Any other value fails with a fixed localized
 * message.
 */
using Installer.Core.Resources.Languages;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserCustomChecker.Abstractions;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserCustomChecker.Checkers
{
    public class MupModeCustomChecker : ICustomParserChecker
    {
        public string GenerateMessageOnError()
        {
            return Lang.CommandLineParser_MupModeError;
        }

        public bool IsParsingSuccessful(Switches switches, ICollection<string> rawArgs)
        {
            if (switches == null)
            {
                throw new ArgumentNullException(nameof(switches));
            }

            var extractDriversMode = switches.SpecialMupMode;

            if (extractDriversMode == null)
            {
                return true;
            }

            // This is a substring test, not an exact match, so "logfile=C:\x.log" and
            // "xEXTRACTDRIVERS" both pass. The path after LOGFILE is checked by the log-file
            // checker, which reads only values that start with LOGFILE.
            return IsValidExtractDriverMode(extractDriversMode) || IsValidLogFileMode(extractDriversMode);
        }

        private static bool IsValidLogFileMode(string extractDriversMode)
        {
            return extractDriversMode.Contains("LOGFILE", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsValidExtractDriverMode(string extractDriversMode)
        {
            return extractDriversMode.Contains("EXTRACTDRIVERS", StringComparison.OrdinalIgnoreCase);
        }
    }
}
