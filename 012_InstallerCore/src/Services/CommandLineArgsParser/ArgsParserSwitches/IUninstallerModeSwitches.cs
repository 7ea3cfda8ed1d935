namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

/// <summary>
/// The view of <see cref="Switches"/> that the Uninstaller mode reads.
/// </summary>
public interface IUninstallerModeSwitches
{
}
