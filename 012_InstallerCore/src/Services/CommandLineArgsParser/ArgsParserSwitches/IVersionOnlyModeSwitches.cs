namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

/// <summary>
/// The view of <see cref="Switches"/> that the VersionOnly mode reads.
/// </summary>
public interface IVersionOnlyModeSwitches
{
    bool ShowVersion { get; }
}
