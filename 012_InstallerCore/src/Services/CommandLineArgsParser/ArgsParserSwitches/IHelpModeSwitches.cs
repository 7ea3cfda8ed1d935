namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

/// <summary>
/// The view of <see cref="Switches"/> that the Help mode reads.
/// </summary>
public interface IHelpModeSwitches
{
    bool Help { get; }
    string? LanguageCode { get; }
}
