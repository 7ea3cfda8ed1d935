using Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

namespace Installer.Core.Services.CommandLineArgsParser;

/// <summary>
/// Parses the installer's command line into <see cref="Switches"/> and runs the custom checkers.
/// </summary>
public interface IArgsParserService
{
    /// <summary>The switches of the last successful parse.</summary>
    Switches ParsedSwitches { get; }

    /// <summary>Parses the command line; false (after showing the message) when it is not valid.</summary>
    bool ParseArgs();
}
