/*
 * Parses the installer's command line: the arguments come from the collector, are cleaned by the
 * preparer, and every token whose cleaned form is an option name of Switches is handed to
 * CommandLineParser as "--long" or "-s"; other tokens (values) go in unchanged, so a path such as
 * /logs/x.log keeps its leading slash. Unknown tokens are left to the unknown-argument checker. On a
 * parse error the help text (built from the Lang texts) is shown, on the first failing custom checker
 * its message; either way ParseArgs returns false and ParsedSwitches stays as it was.
 */
using System.Reflection;
using CommandLine;
using CommandLine.Text;
using Installer.Core.Services.Collectors.CommandLineArgsCollector;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserCustomChecker.Abstractions;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;
using Installer.Core.Services.ConsoleManager;

namespace Installer.Core.Services.CommandLineArgsParser;

public class ArgsParserService : IArgsParserService
{
    private readonly ICommandLineArgsCollector _commandLineArgsCollector;
    private readonly IArgsPreparer _argsPreparer;
    private readonly IEnumerable<ICustomParserChecker> _customParserCheckers;
    private readonly IConsoleManager _consoleManager;

    public ArgsParserService(ICommandLineArgsCollector commandLineArgsCollector, IArgsPreparer argsPreparer,
        IEnumerable<ICustomParserChecker> customParserCheckers, IConsoleManager consoleManager)
    {
        _commandLineArgsCollector = commandLineArgsCollector;
        _argsPreparer = argsPreparer;
        _customParserCheckers = customParserCheckers;
        _consoleManager = consoleManager;
    }

    public Switches ParsedSwitches { get; private set; }

    public bool ParseArgs()
    {
        var rawArgs = _commandLineArgsCollector.GetCommandLineArgs().ToList();
        var cleanArgs = _argsPreparer.CleanArgs(rawArgs).ToList();
        var optionTokens = GetOptionTokens();
        var parserArgs = rawArgs.Select((raw, i) => optionTokens.TryGetValue(cleanArgs[i], out var option) ? option : raw);

        using var parser = new Parser(settings =>
        {
            settings.IgnoreUnknownArguments = true;
            settings.HelpWriter = null;
        });
        var result = parser.ParseArguments<Switches>(parserArgs);
        if (result.Tag == ParserResultType.NotParsed)
        {
            _consoleManager.WriteLine(HelpText.AutoBuild(result, h => h, e => e), false);
            return false;
        }

        foreach (var checker in _customParserCheckers)
        {
            if (!checker.IsParsingSuccessful(result.Value, rawArgs))
            {
                _consoleManager.WriteLine(checker.GenerateMessageOnError(), false);
                return false;
            }
        }

        ParsedSwitches = result.Value;
        return true;
    }

    /// <summary>Bare option names (any case) to the token CommandLineParser expects.</summary>
    private static Dictionary<string, string> GetOptionTokens()
    {
        var tokens = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["help"] = "--help", ["version"] = "--version" };
        foreach (var option in typeof(Switches).GetProperties().Select(p => p.GetCustomAttribute<OptionAttribute>()).Where(o => o != null))
        {
            if (!string.IsNullOrEmpty(option!.LongName)) tokens[option.LongName] = "--" + option.LongName;
            if (!string.IsNullOrEmpty(option.ShortName)) tokens[option.ShortName] = "-" + option.ShortName;
        }

        return tokens;
    }
}
