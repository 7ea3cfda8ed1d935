namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

/// <summary>
/// The view of <see cref="Switches"/> that the Uninstaller mode reads.
/// </summary>
public interface IUninstallerModeSwitches
{
    bool UninstallerMode { get; }
    string? Report { get; }
    bool SingleLogFile { get; }
    string? LanguageCode { get; }
    bool OutputFullLog { get; }
    bool RebootRequired { get; }
    bool TerminateProcesses { get; }
}
