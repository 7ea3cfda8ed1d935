/*
 * Validates the -g language switch against the cultures reported by the injected language
 * collector, and builds an error message listing the accepted culture names. The checker keeps no
 * state of its own and reads SupportedCultures from the collector on every call.
 */
using Installer.Core.Resources.Languages;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserCustomChecker.Abstractions;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;
using Installer.Core.Services.Collectors.LanguageCollector;

namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserCustomChecker.Checkers
{
    public class LanguageCustomChecker : ICustomParserChecker
    {
        private readonly ILanguageCollector _languageCollector;

        public LanguageCustomChecker(ILanguageCollector languageCollector)
        {
            _languageCollector = languageCollector ?? throw new ArgumentNullException(nameof(languageCollector));
        }

        public string GenerateMessageOnError()
        {
            string message = Lang.CommandLineParser_LanguageCodeError + Environment.NewLine;
            // Names come from CultureInfo.Name, for example "de-DE"; the qps-ploc entry is
            // removed, ignoring case, and the rest are joined with commas and no spaces.
            List<string> listOfLangs = _languageCollector.SupportedCultures.Select(culture => culture.Name).Where(
                    c => !c.Equals("qps-ploc", StringComparison.OrdinalIgnoreCase))
                .ToList();

            return message + string.Join(',', listOfLangs);
        }

        public bool IsParsingSuccessful(Switches switches, ICollection<string> rawArgs)
        {
            if (switches == null)
            {
                throw new ArgumentNullException(nameof(switches));
            }

            var languageCode = switches.LanguageCode;

            // No -g switch given means there is nothing to validate, so parsing passes.
            if (languageCode == null)
            {
                return true;
            }

            // The match ignores case, so "DE-de" is accepted for the supported culture "de-DE".
            return _languageCollector.SupportedCultures.Any(culture => culture.Name.Equals(languageCode, StringComparison.OrdinalIgnoreCase));
        }
    }
}
