namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

/// <summary>
/// The view of <see cref="Switches"/> that the Silent mode reads.
/// </summary>
public interface ISilentModeSwitches
{
    bool SilentMode { get; }
    bool SilentFreshMode { get; }
    string? Report { get; }
    bool SingleLogFile { get; }
    string? LanguageCode { get; }
    bool OutputFullLog { get; }
    bool RebootRequired { get; }
    bool TerminateProcesses { get; }
    bool NoExtras { get; }
    bool Overwrite { get; }
    bool NoUninstall { get; }
}
