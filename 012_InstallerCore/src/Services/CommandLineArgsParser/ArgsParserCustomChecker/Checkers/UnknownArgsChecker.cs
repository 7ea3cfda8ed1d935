/*
 * Rejects command lines whose tokens do not line up with the options declared for Switches. Option
 * names are gathered by reflection from OptionAttribute on the class and on its interfaces. The
 * cleaned raw arguments are then walked in adjacent pairs. A boolean flag must be followed by
 * another option name, and a token that is not an option name, such as a value, must also be
 * followed by an option name.
 */
using System.Reflection;
using CommandLine;
using Installer.Core.Resources.Languages;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserCustomChecker.Abstractions;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserCustomChecker.Checkers
{
    public class UnknownArgsChecker : ICustomParserChecker
    {
        private readonly IArgsPreparer _argsPreparer;

        public UnknownArgsChecker(IArgsPreparer argsPreparer)
        {
            _argsPreparer = argsPreparer;
        }

        public string GenerateMessageOnError()
        {
            return Lang.CommandLineParser_InvalidCmdParameters;
        }

        public bool IsParsingSuccessful(Switches switches, ICollection<string> rawArgs)
        {
            if (switches == null)
            {
                throw new ArgumentNullException(nameof(switches));
            }

            PropertyInfo[] properties = switches.GetType().GetProperties();
            // Properties of the implemented interfaces are added, so options declared there are
            // recognised too. A property seen from both sources only repeats its names, which does
            // not change the Any checks below.
            IEnumerable<PropertyInfo> innerProperties =
                switches.GetType().GetInterfaces().SelectMany(h => h.GetProperties());
            List<PropertyInfo> commandLineArgsProperties = properties
                .Concat(innerProperties)
                .ToList();

            // Only bool options count as flags that take no value; every other option is expected
            // to be followed by its value.
            List<PropertyInfo> booleanProperties = commandLineArgsProperties.Where(prop =>
                    prop.IsDefined(typeof(OptionAttribute), inherit: true) && prop.PropertyType == typeof(bool))
                .ToList();

            IEnumerable<string> allArgsNames = GetCmdNames(commandLineArgsProperties);
            IEnumerable<string> notValueArgsNames = GetCmdNames(booleanProperties);
            // Tokens are compared with the bare ShortName and LongName strings, so CleanArgs must
            // yield tokens in that form for any option to match.
            string[] parsedCmdArgs = _argsPreparer.CleanArgs(rawArgs).ToArray();

            // Stops one token before the end because each step looks at the next token, so the
            // last token is never checked on its own. Example: "report x.log reboot" passes,
            // "reboot x" fails at i=0, and "x y" fails because neither token is a name. A single
            // token or an empty list always passes.
            for (int i = 0; i < parsedCmdArgs.Length - 1; i++)
            {
                if (notValueArgsNames.Any(n => n.Equals(parsedCmdArgs[i], StringComparison.OrdinalIgnoreCase)))
                {
                    if (!allArgsNames.Any(n => n.Equals(parsedCmdArgs[i + 1], StringComparison.OrdinalIgnoreCase)))
                    {
                        return false;
                    }
                }

                if (!allArgsNames.Any(n => n.Equals(parsedCmdArgs[i], StringComparison.OrdinalIgnoreCase)))
                {
                    if (!allArgsNames.Any(n => n.Equals(parsedCmdArgs[i + 1], StringComparison.OrdinalIgnoreCase)))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Collects both names of each option, for example "b" and "reboot" for RebootRequired.
        /// Properties without the attribute add nothing.
        /// </summary>
        private static IEnumerable<string> GetCmdNames(ICollection<PropertyInfo> properties)
        {
            var names = new List<string>();

            foreach (PropertyInfo propertyInfo in properties)
            {
                if (propertyInfo != null!)
                {
                    string? shortName = propertyInfo.GetCustomAttribute<OptionAttribute>()?.ShortName;
                    if (shortName != null)
                    {
                        names.Add(shortName);
                    }

                    string? longName = propertyInfo.GetCustomAttribute<OptionAttribute>()?.LongName;
                    if (longName != null)
                    {
                        names.Add(longName);
                    }
                }
            }

            return names;
        }
    }
}
