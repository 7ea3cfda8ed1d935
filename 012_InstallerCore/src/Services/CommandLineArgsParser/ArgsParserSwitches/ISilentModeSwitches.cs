namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

/// <summary>
/// The view of <see cref="Switches"/> that the Silent mode reads.
/// </summary>
public interface ISilentModeSwitches
{
}
