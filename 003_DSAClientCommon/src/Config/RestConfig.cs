using System.Text.Json;

namespace DSAClientCommon.Config
{
    /// <summary>
    /// Provides settings for communicating with the DSA service REST API
    /// </summary>
    public static class RestConfig
    {
        /// <summary>
        /// The name of the DSA service
        /// </summary>
        public static readonly string ServiceName = "DSAService";

        public static readonly string BaseApiPath = "/intel/v1.0/";

        /// <summary>
        /// The http url of the DSA service
        /// </summary>
        public static readonly string ServiceHttpHost = "http://127.0.0.1";

        /// <summary>
        /// Collection of ports that the DSA service will try listening on.
        /// </summary>
        public static readonly int[] HttpBindingPorts = new[] { 28385, 28386, 28387, 28388, 28389 };

        public static readonly int ResponseTimeout = 100000;    // 100 seconds

        public static readonly string PingCommand = $"ping";

        public static readonly string SettingsGetCommand = $"settings/get";

        public static readonly string SettingsSetCommand = $"settings/set";

        public static readonly string ScanCommand = $"detect/getproductsanddownloads";

        public static readonly string ScanRefreshCommand = $"detect/getproductsanddownloadsrefresh";

        public static readonly string AfterInstallScanCommand = $"detect/getproductsanddownloadsafterinstall";

        public static readonly string RemainingRefreshesCommand = $"settings/remainingrefreshes";

        public static readonly string DownloadCommand = $"download";

        public static readonly string DownloadProgressCommand = $"download/progress";

        public static readonly string CancelDownloadCommand = $"download/cancel";

        public static readonly string InstallCommand = $"install";

        public static readonly string InstallProgressCommand = $"install/progress";

        /// <summary>
        /// The test ping command will send this integer value
        /// </summary>
        public static readonly int PingSendValue = 100;

        /// <summary>
        /// The test ping command will expect this integer value in return
        /// </summary>
        public static readonly int PingReturnValue = PingSendValue * 2;

        public static readonly int CallbackInterval = 250;

        public static readonly string SourceParameter = "bridgeVer";     // Parameter is name not value

        public static readonly JsonSerializerOptions JsonSerializerOptions = new JsonSerializerOptions()
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        public static readonly int ScanCacheSeconds = 300;

        public static readonly int MAX_RESULTS_REFRESH_COUNT = 10;

        public static readonly string BETA_OPT_IN_SETTING_NAME = "BetaOptIn";
    }
}
