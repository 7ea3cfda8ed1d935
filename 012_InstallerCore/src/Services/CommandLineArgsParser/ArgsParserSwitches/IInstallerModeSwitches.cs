/*
 * Narrows Switches to the options the Installer mode reads: the report, language and logging
 * choices, reboot and process handling, the resource code and auto-install mode, and the flags
 * that skip, force or limit parts of the driver and extras installation.
 */
namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

/// <summary>
/// The view of <see cref="Switches"/> that the Installer mode reads.
/// </summary>
public interface IInstallerModeSwitches
{
    string? Report { get; }
    bool SingleLogFile { get; }
    string? LanguageCode { get; }
    bool OutputFullLog { get; }
    bool RebootRequired { get; }
    bool TerminateProcesses { get; }
    string? ResCode { get; }
    bool ForceStaticBackground { get; }
    bool NoExtras { get; }
    bool NoGfxDriver { get; }
    bool Overwrite { get; }
    bool NoUninstall { get; }
    bool SkipLegacyRemoval { get; }
    bool DoNotForceInf { get; }
    bool DisableDigitalSignatureVerification { get; }
    bool IntegratedDriverOnly { get; }
    bool DiscreteDriverOnly { get; }
    bool UnifiedDriverOnly { get; }
    bool OneCoreDriverOnly { get; }
    bool LegacyDriverOnly { get; }
    string? AutoInstallMode { get; }
}
