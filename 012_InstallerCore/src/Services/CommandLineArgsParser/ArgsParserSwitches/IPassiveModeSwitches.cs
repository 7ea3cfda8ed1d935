namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

/// <summary>
/// The view of <see cref="Switches"/> that the Passive mode reads.
/// </summary>
public interface IPassiveModeSwitches
{
    bool PassiveMode { get; }
    string? Report { get; }
    bool SingleLogFile { get; }
    string? LanguageCode { get; }
    bool OutputFullLog { get; }
    bool TerminateProcesses { get; }
    bool NoExtras { get; }
    bool Overwrite { get; }
    bool NoUninstall { get; }
}
