/*
 * Names and values the installer's services share: file names and extensions, registry keys,
 * log and dump locations, and the lists the INF and device checks compare with.
 */
namespace Installer.Core
{
    public static class Constants
    {
        public const string InfFileExtension = ".inf";
        public const string MsiExtension = ".msi";
        public const string MupFileName = "mup.xml";

        /// <summary>TargetOSVersion decorations start with NT (NTamd64.10.0...).</summary>
        public const string NTBasedSystem = "NT";
        public const char TargetOsVersionSeparator = '.';

        public const string IntelManufacturerId = "VEN_8086";
        public static readonly string[] IntelManufacturerNames = { "Intel" };

        public static readonly string[] GraphicsDriverInfFileNames =
            { "iigd_dch.inf", "iigd_dch_i.inf", "iigd_dch_d.inf", "iigd_oc.inf", "igdlh64.inf" };
        public static readonly string[] AudioDriverInfFileNames = { "IntcDAud.inf" };
        public static readonly string[] SupportedInfFileNames = GraphicsDriverInfFileNames.Concat(AudioDriverInfFileNames).ToArray();
        public static readonly string[] BasicDisplayAdapterInfFileNames = { "basicdisplay.inf" };

        /// <summary>Platform names in the install sections of graphics generation 12 and newer.</summary>
        public static readonly string[] Gen12PlusInstallSectionNames = { "TGL", "RKL", "ADL", "DG1", "DG2", "MTL", "ARL", "LNL", "BMG", "PTL" };

        public static readonly string InstallerExtrasResourcesSourceSubDirectory = "Extras";
        public static readonly string DriverStorePathWithoutSystemDirectory = Path.Combine("Windows", "System32", "DriverStore", "FileRepository");

        public const string UninstallAppRegKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string Win64UninstallAppRegKey = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>Under CommonApplicationData.</summary>
        public static readonly string DefaultLogFileDirectorySubPath = Path.Combine("Intel", "Logs");
        public const string DefaultInstallerLogFileSpecificDirectoryName = "Installer";
        public const string DefaultInstallerLogFilePrefix = "Installer";
        public const int DefaultLogExpirationTimeInDays = 30;

        /// <summary>{0}: process name, {1}: time stamp.</summary>
        public const string DefaultDumpFileNameTemplate = "{0}_{1}.dmp";

        /// <summary>A path in these folders or below them is not a safe location.</summary>
        public static readonly Environment.SpecialFolder[] UnsafeSpecialFoldersWithSubFolders =
        {
            Environment.SpecialFolder.Windows,
            Environment.SpecialFolder.System,
            Environment.SpecialFolder.SystemX86,
            Environment.SpecialFolder.CommonProgramFiles,
            Environment.SpecialFolder.CommonProgramFilesX86,
        };

        /// <summary>A path right in these folders is not a safe location.</summary>
        public static readonly Environment.SpecialFolder[] UnsafeSpecialFolders =
        {
            Environment.SpecialFolder.ProgramFiles,
            Environment.SpecialFolder.ProgramFilesX86,
            Environment.SpecialFolder.CommonApplicationData,
            Environment.SpecialFolder.UserProfile,
        };
    }
}
