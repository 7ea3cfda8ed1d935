/*
 * Holds the library's settings: target environment, storage location, logger level, download mode
 * and an optional API address override. The storage directory, the API address and the download
 * mode are worked out again on every read rather than stored. Every constructor sets
 * StorageLocation before anything reads StorageDirPath. Each then builds the CredentialManager
 * from the resolved directory and calls SetLogger last, so the log file goes into that same
 * directory. The last two constructors never set TargetEnvironment, so it keeps the enum's default
 * value.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using TELVIRIX.Data.Database;

namespace TELVIRIX.Common
{
    public class TelvirixConfiguration
    {
        private const string LogFileName = "TELVIRIX.log";
        /// <summary>
        /// Used only when StorageLocation is Custom; a null value falls back to the AppData path.
        /// </summary>
        private string? _storageDirPath;
        private Uri? _customApiBaseAddress;
        /// <summary>
        /// Stored mode as set; the DownloadMode getter may report ForceOffline instead.
        /// </summary>
        private DownloadOption _downloadMode;
        public TELVIRIXStorageLocation StorageLocation { get; }
        public LoggerLevel LoggerLevel { get; set; }
        public CredentialManager CredentialManager { get; }

        public TELVIRIXEnvironment TargetEnvironment { get; }

        /// <summary>
        /// Both candidate paths are rebuilt on each read, e.g. AppData resolves to the local
        /// application data folder plus Intel\TELVIRIX.
        /// </summary>
        public string StorageDirPath
        {
            get
            {
                var programDataPath =
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Intel",
                        "TELVIRIX");
                var appDataPath =
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Intel",
                        "TELVIRIX");

                return StorageLocation switch
                {
                    TELVIRIXStorageLocation.ProgramData => programDataPath,
                    TELVIRIXStorageLocation.AppData => appDataPath,
                    TELVIRIXStorageLocation.Custom => _storageDirPath ?? appDataPath,
                    _ => appDataPath
                };
            }
            // Throws unless StorageLocation is Custom, so StorageLocation must be assigned before
            // this setter runs.
            set
            {
                if (StorageLocation == TELVIRIXStorageLocation.Custom)
                    _storageDirPath = value;
                else
                    throw new InvalidOperationException();
            }
        }

        public Uri? ApiBaseAddress
        {
            get
            {
                // An explicit address overrides the environment-based choice entirely.
                if (_customApiBaseAddress != null)
                    return _customApiBaseAddress;

                // Unlisted environment values, including an unset default, fall back to the
                // production address.
                return TargetEnvironment switch
                {
                    TELVIRIXEnvironment.Prod => new Uri("https://gameplayapi.example/"),
                    TELVIRIXEnvironment.Test => new Uri("https://tst-gameplayapi.example/"),
                    TELVIRIXEnvironment.TestNoCache => new Uri("https://preprod-gameplayapi.example/"),
                    TELVIRIXEnvironment.Dev => new Uri("https://telvirix-api-dev.example/"),
                    _ => new Uri("https://gameplayapi.example/")
                };
            }
            set => _customApiBaseAddress = value;
        }

        public DownloadOption DownloadMode
        {
            get
            {
                // ForceDownload and ForceOffline pass through unchanged; only Normal is checked
                // against the network.
                if (_downloadMode != DownloadOption.Normal) 
                    return _downloadMode;
                if (NetworkInterface.GetIsNetworkAvailable())
                    return _downloadMode;
                // The stored mode stays Normal, so every read while the network is down repeats
                // the check and logs this warning again.
                Logger.Warning("Unable to connect to the network. Forcing offline mode");
                return DownloadOption.ForceOffline;
            }
            set => _downloadMode = value;
        }

        public TelvirixConfiguration(TELVIRIXEnvironment targetEnvironment,
            TELVIRIXStorageLocation storageLocation = TELVIRIXStorageLocation.AppData)
        {
            TargetEnvironment = targetEnvironment;
            StorageLocation = storageLocation;
            LoggerLevel = LoggerLevel.Disabled;
            DownloadMode = DownloadOption.Normal;
            // Receives the directory resolved at this moment, which depends on StorageLocation
            // already being set.
            CredentialManager = new CredentialManager(StorageDirPath);
            SetLogger();
        }

        public TelvirixConfiguration(TELVIRIXEnvironment targetEnvironment, LoggerLevel loggerLevel,
            TELVIRIXStorageLocation storageLocation = TELVIRIXStorageLocation.AppData)
        {
            TargetEnvironment = targetEnvironment;
            StorageLocation = storageLocation;
            LoggerLevel = loggerLevel;
            DownloadMode = DownloadOption.Normal;
            CredentialManager = new CredentialManager(StorageDirPath);
            SetLogger();
        }

        public TelvirixConfiguration(Uri? apiBaseAddress = null, LoggerLevel loggerLevel = LoggerLevel.Disabled,
            DownloadOption downloadOption = DownloadOption.Normal,
            TELVIRIXStorageLocation storageLocation = TELVIRIXStorageLocation.AppData)
        {
            ApiBaseAddress = apiBaseAddress;
            StorageLocation = storageLocation;
            LoggerLevel = loggerLevel;
            DownloadMode = downloadOption;
            CredentialManager = new CredentialManager(StorageDirPath);
            SetLogger();
        }

        public TelvirixConfiguration(string storageDirPath, Uri? apiBaseAddress = null,
            LoggerLevel loggerLevel = LoggerLevel.Disabled,
            DownloadOption downloadOption = DownloadOption.Normal)
        {
            // Must come before the StorageDirPath assignment below, because that setter throws for
            // any non-Custom location.
            StorageLocation = TELVIRIXStorageLocation.Custom;
            StorageDirPath = storageDirPath;
            LoggerLevel = loggerLevel;
            DownloadMode = downloadOption;
            ApiBaseAddress = apiBaseAddress;
            CredentialManager = new CredentialManager(StorageDirPath);
            SetLogger();
        }

        /// <summary>
        /// Log path is the storage directory joined with TELVIRIX.log, logged at the current
        /// LoggerLevel.
        /// </summary>
        private void SetLogger() => Logger.SetLogFile(Path.Combine(StorageDirPath, LogFileName), LoggerLevel);

        /// <summary>
        /// Normal is the only option that the getter can downgrade to ForceOffline when no network
        /// is available.
        /// </summary>
        public enum DownloadOption
        {
            Normal,
            ForceDownload,
            ForceOffline
        }
    }
}
