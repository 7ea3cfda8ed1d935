namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

/// <summary>
/// The view of <see cref="Switches"/> that the Passive mode reads.
/// </summary>
public interface IPassiveModeSwitches
{
}
