/*
 * Validates the res switch by wrapping its value in a DisplaySetting and asking the injected
 * validator whether it is valid. On failure it builds a message that lists the resolution codes
 * the display currently offers. The reader enumerates the available display modes, and the decoder
 * turns each one into a code string. Modes the decoder cannot encode are dropped from the list.
 */
using Installer.Core.Models;
using Installer.Core.Resources.Languages;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserCustomChecker.Abstractions;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;
using Installer.Core.Services.SpecialModeServices.DisplaySettingService;

namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserCustomChecker.Checkers
{
    public class ResCodeCustomChecker : ICustomParserChecker
    {
        private readonly IDisplaySettingValidator _displaySettingValidator;
        private readonly IDisplaySettingReader _displaySettingReader;
        private readonly IDisplaySettingDecoder _displaySettingDecoder;

        public ResCodeCustomChecker(
            IDisplaySettingValidator displaySettingValidator,
            IDisplaySettingReader displaySettingReader,
            IDisplaySettingDecoder displaySettingDecoder)
        {
            _displaySettingValidator = displaySettingValidator ?? throw new ArgumentNullException(nameof(displaySettingValidator));
            _displaySettingReader = displaySettingReader ?? throw new ArgumentNullException(nameof(displaySettingReader));
            _displaySettingDecoder = displaySettingDecoder ?? throw new ArgumentNullException(nameof(displaySettingDecoder));
        }

        public string GenerateMessageOnError()
        {

            IEnumerable<string>? availableResCodes = GetAvailableResCodes();

            return Lang.CommandLineParser_ResolutionCodeError + Environment.NewLine +
                   string.Join(',', availableResCodes ?? new List<string>());
        }

        public bool IsParsingSuccessful(Switches switches, ICollection<string> rawArgs)
        {
            // A null switches object and a missing res value both count as success here, whereas
            // the other checkers throw on null switches.
            string? resCode = switches?.ResCode;

            return resCode == null || _displaySettingValidator.IsSettingValid(new DisplaySetting(resCode));
        }

        /// <summary>
        /// This is a lazy iterator: the reader and decoder run only when string.Join enumerates it
        /// inside GenerateMessageOnError, and they run again on every call.
        /// </summary>
        private IEnumerable<string> GetAvailableResCodes()
        {
            // A null mode list is treated as empty, so the message then ends with nothing after
            // the newline.
            var availableDisplayModes = _displaySettingReader.EnumAvailableDisplayModes() ?? new List<DisplaySetting>();

            foreach (var availableDisplayMode in availableDisplayModes)
            {
                var resCode = _displaySettingDecoder.DecodeToResCode(availableDisplayMode);
                if (resCode != null)
                {
                    yield return resCode;
                }
            }
        }
    }
}
