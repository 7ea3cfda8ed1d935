namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

/// <summary>
/// The view of <see cref="Switches"/> that the CreateMup mode reads.
/// </summary>
public interface ICreateMupModeSwitches
{
    string? CreateMupMode { get; }
    string? Report { get; }
    bool OutputFullLog { get; }
}
