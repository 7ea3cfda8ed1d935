using Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserCustomChecker.Abstractions;

/// <summary>
/// A check run on the parsed switches after CommandLineParser; on failure its message is shown.
/// </summary>
public interface ICustomParserChecker
{
    bool IsParsingSuccessful(Switches switches, ICollection<string> rawArgs);
    string GenerateMessageOnError();
}
