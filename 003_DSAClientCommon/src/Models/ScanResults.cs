/*
 * Holds everything one scan returns: updates, hidden items, history, progress, messages and system
 * details. Every property is nullable, so missing JSON keys stay null. The object is read with the
 * shared case-insensitive camelCase options and written back with default options.
 */
using DSAClientCommon.Config;
using System.Collections.Generic;
using System.Text.Json;

namespace DSAClientCommon.Models
{
    public class ScanResults
    {
        public bool? FromCache { get; set; }

        public bool? AutoStartInstall { get; set; }

        public List<int>? AutoStartAvailableUpdateIds { get; set; }

        public bool? AnyApplicableSoftware { get; set; }

        public string? ManufacturerName { get; set; }

        public string? ManufacturerSupportLink { get; set; }

        public string? ManufacturerSoftwareLink { get; set; }

        public string? LastUpdatedDate { get; set; }

        public List<AvailableUpdate>? AvailableUpdates { get; set; }

        public List<AvailableUpdate>? HiddenUpdates { get; set; }

        /// <summary>
        /// Deserializing these entries runs the InstallHistoryEntry parameterless constructor,
        /// which resets the static converter that InstallHistoryEntry uses to format timestamps.
        /// </summary>
        public List<InstallHistoryEntry>? InstallHistory { get; set; }

        public List<DownloadStatus>? DownloadProgress { get; set; }

        public List<InstallStatus>? InstallProgress { get; set; }

        public int? TotalInstallHistoryPages { get; set; }

        public List<UiMessage>? Messages { get; set; }

        public List<UiMessage>? HiddenMessages { get; set; }

        public ThisPc? ThisPc { get; set; }

        public DevicesAndDrivers? DevicesAndDrivers { get; set; }

        public List<IntelSoftware>? IntelSoftware { get; set; }

        public bool? IsSelfUpdating { get; set; }

        public bool? IsWaitingForReboot { get; set; }

        /// <summary>
        /// Default options write PascalCase names, which FromJson still reads because the shared
        /// options ignore case.
        /// </summary>
        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }

        public static ScanResults? FromJson(string json)
        {
            ScanResults? result = null;
            // Only null input yields null; an empty or malformed string goes to the deserializer,
            // which throws a JsonException.
            if (json != null)
            {
                result = JsonSerializer.Deserialize<ScanResults>(json, RestConfig.JsonSerializerOptions) ?? default;
            }
            return result;
        }
    }
}
