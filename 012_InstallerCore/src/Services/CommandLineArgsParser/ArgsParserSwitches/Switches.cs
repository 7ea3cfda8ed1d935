/*
 * Holds every installer switch as one mutable set of properties that CommandLineParser fills in
 * and that the custom checkers and mode interfaces then read. Only properties with OptionAttribute
 * are bound from the command line by that library. The rest, such as SpecialMupMode, the silent
 * and passive flags and the driver-selection flags, keep their defaults unless other code assigns
 * them. HelpText values are names of Lang resource properties that the library looks up through
 * ResourceType, so renaming such an entry breaks the help text for that option. Bool options are
 * flags that take no value, and the unknown-argument checker relies on this when it pairs tokens.
 */
using CommandLine;
using Installer.Core.Resources.Languages;

namespace Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches
{
    /// <summary>
    /// One object implements every mode interface, so each part of the installer can take a narrow
    /// view of the same parsed values. The unknown-argument checker reflects over this class and
    /// over these interfaces, so an option attribute placed on either one makes that name a
    /// recognised token.
    /// </summary>
    public class Switches : IInstallerModeSwitches, IPassiveModeSwitches, ISilentModeSwitches, IMupModeSwitches, IUninstallerModeSwitches, IVersionOnlyModeSwitches, IHelpModeSwitches, ICreateMupModeSwitches
    {
        /// <summary>
        /// Gets or sets a value indicating whether passive mode is on
        /// (passive mode = no UI and reboots are suppressed).
        /// </summary>
        public bool PassiveMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether gui is suppressed (silent mode).
        /// If this mode is on, reboots prompts appears.
        /// </summary>
        public bool SilentMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether silent 'fresh' install is on.
        /// </summary>
        public bool SilentFreshMode { get; set; }

        /// <summary>
        /// Takes a path value. The log-file checker requires a .log, .txt or .tmp extension and
        /// then a passing location check, so C:\logs\setup.log is accepted only if both pass. The
        /// option is not required, so leaving it out keeps Report null and skips both checks.
        /// </summary>
        [Option("report", MetaValue = "<Path>", HelpText = nameof(Lang.CommandLineParser_ReportHelpTxt),
            ResourceType = typeof(Lang), Required = false)]
        public string? Report { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether all log messages will be written to one file.
        /// </summary>
        [Option("singleLogFile", HelpText = nameof(Lang.CommandLineParser_SingleLogFileHelpTxt), ResourceType = typeof(Lang))]
        public bool SingleLogFile { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the reboot should be performed after installation.
        /// </summary>
        [Option('b', "reboot", HelpText = nameof(Lang.CommandLineParser_RebootHelpTxt), ResourceType = typeof(Lang))]
        public bool RebootRequired { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether conflicted background applications should be terminated.
        /// </summary>
        [Option("terminateProcesses", HelpText = nameof(Lang.CommandLineParser_ForceAppHelpTxt), ResourceType = typeof(Lang))]
        public bool TerminateProcesses { get; set; }

        /// <summary>
        /// Gets or sets the language code of the installer.
        /// </summary>
        [Option('g', MetaValue = "<lcid>", HelpText = nameof(Lang.CommandLineParser_LanguageCodeHelpTxt), ResourceType = typeof(Lang))]
        public string? LanguageCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether installer works in 'MUP-mode'.
        /// </summary>
        public string? SpecialMupMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether MS update window should be turned off.
        /// </summary>
        public bool NoDriver { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether installer shows version number and exits.
        /// </summary>
        public bool ShowVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether installer shows command line arguments help and exits.
        /// </summary>
        public bool Help { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether only integrated graphics drivers will be present for install.
        /// </summary>
        public bool IntegratedDriverOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether only discrete graphics drivers will be present for install.
        /// </summary>
        public bool DiscreteDriverOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether only unified graphics drivers will be present for install.
        /// </summary>
        public bool UnifiedDriverOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether only One-core windows graphics drivers will be present for install.
        /// </summary>
        public bool OneCoreDriverOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether only legacy graphics drivers will be present for install.
        /// </summary>
        public bool LegacyDriverOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the driver install package started with insight of uninstaller switch.
        /// </summary>
        public bool UninstallerMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether do not force INF in Mobile graphics driver packages.
        /// </summary>
        public bool DoNotForceInf { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the create MUP mode is active.
        /// </summary>
        public string? CreateMupMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether driver verification will be disabled before installation starts.
        /// </summary>
        public bool DisableDigitalSignatureVerification { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether no Gfx Driver will be present for install.
        /// </summary>
        public bool NoGfxDriver { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to override already existing setup on install and using that existing installed configuration , if applicable.
        /// </summary>
        public bool Overwrite { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to disable Driver Uninstallation to do an installation Overwrite.
        /// </summary>
        public bool NoUninstall { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether no extra contents.
        /// </summary>
        public bool NoExtras { get; set; }

        /// <summary>
        /// Gets or sets a value specifying the automatic install mode.
        /// </summary>
        public string? AutoInstallMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether skip legacy removal.
        /// </summary>
        public bool SkipLegacyRemoval { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the full log should be output.
        /// </summary>
        [Option("outputFullLog", HelpText = nameof(Lang.CommandLineParser_OutputFullLogHelpText), ResourceType = typeof(Lang))]
        public bool OutputFullLog { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether forcing new resolution.
        /// </summary>
        [Option("res", MetaValue = "<axbxcxd>", ResourceType = typeof(Lang), Required = false, HelpText = nameof(Lang.CommandLineParser_ResolutionChangeHelpTxt), Default = null)]
        public string? ResCode { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether installer should force startup dialog background to be static.
        /// </summary>
        [Option("nobackground", Hidden = true, HelpText = nameof(Lang.CommandLineParser_NoBackgroundHelpTxt), ResourceType = typeof(Lang), Required = false)]
        public bool ForceStaticBackground { get; set; }
    }
}
