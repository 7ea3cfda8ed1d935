namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

/// <summary>
/// The view of <see cref="Switches"/> that the Installer mode reads.
/// </summary>
public interface IInstallerModeSwitches
{
}
