/*
 * The service policy as read from its JSON file: the analyzer task (ATL) configurations and the
 * settings the scheduler and the tasks read. Members missing from the JSON keep their defaults
 * (0 / null), which the readers treat as "use the built-in default".
 */
using System.Collections.Generic;

namespace Intel.SUR.Common
{
    public class PolicyContent
    {
        /// <summary>The collector system's GUID (the host uses it when the command line names none).</summary>
        public string SystemGuid { get; set; }

        public ATLConfigs ATLConfiguration { get; set; }
        public int ATLExecutionTimeoutInMS { get; set; }
        /// <summary>single, quarter, half (default), all or no_throttle.</summary>
        public string ATLDegreeOfParallelism { get; set; }
        public int ATLExecutionDelayOffsetInMs { get; set; }
        public int ATLExecutionDelayJitterInMs { get; set; }
        /// <summary>A System.Threading.ThreadPriority name; BelowNormal when not set.</summary>
        public string ATLWorkerThreadPriority { get; set; }

        public int DriverDetectionFrequency { get; set; }
        public SolletixConfig SolletixConfig { get; set; }
        public CapiConfig CapiConfig { get; set; }
        public textFileExtractorConfig TextExtractConfig { get; set; }
    }

    public class ATLConfigs
    {
        public ATLConfig[] ATLs { get; set; }
    }

    /// <summary>
    /// One analyzer task: its class, its assembly as ${SUR_BIN}\&lt;assembly&gt;.dll, the ids of the
    /// tasks it waits for and its parameter string.
    /// </summary>
    public class ATLConfig
    {
        public string ClassName { get; set; }
        public string Path { get; set; }
        public string[] Dependency { get; set; }
        public string ParamString { get; set; }
        public bool BypassDigitalSignatureCheck { get; set; }
    }

    public class SolletixConfig
    {
        public int MaxETLFileSize { get; set; }
        /// <summary>Entries with the keys EventId and MaxEventCount.</summary>
        public List<Dictionary<string, int>> SOLLETIXEventsCap { get; set; }
    }

    /// <summary>023's settings, under the JSON names its log lines give them.</summary>
    public class CapiConfig
    {
        [System.Text.Json.Serialization.JsonPropertyName("api_aggregation_duration_min")]
        public int ApiAggrDurationMins { get; set; }
        [System.Text.Json.Serialization.JsonPropertyName("max_etl_filesize_bytes")]
        public int MaxEtlFileSizeInBytes { get; set; }
    }

    public class textFileExtractorConfig
    {
        public List<singleFileExtractorConfig> fileExtractList { get; set; }
    }

    public class singleFileExtractorConfig
    {
        public string description { get; set; }
        public string searchPath { get; set; }
        public string searchPathRe { get; set; }
        public string fileName { get; set; }
        public string fileNameRe { get; set; }
        public string encoding { get; set; }
        public string onMultiFinds { get; set; }
        public string outputType { get; set; }
        public string[] outputFiltering { get; set; }
        public string[][] outputBlacklist { get; set; }
        public string fileIdentifier { get; set; }
        public string deleteAfterCopy { get; set; }
    }
}
