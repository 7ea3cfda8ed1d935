namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

/// <summary>
/// The view of <see cref="Switches"/> that the Mup mode reads.
/// </summary>
public interface IMupModeSwitches
{
    string? SpecialMupMode { get; }
    string? Report { get; }
    bool SingleLogFile { get; }
    string? LanguageCode { get; }
    bool OutputFullLog { get; }
}
