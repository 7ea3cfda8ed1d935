/*
 * Describes one downloadable update as the service sends it. Every property is nullable, so a key
 * missing from the JSON stays null instead of taking a default value.
 */
using DSAClientCommon.Models.Enums;

namespace DSAClientCommon.Models
{
    public class AvailableUpdate
    {
        /// <summary>
        /// An int, the same type used by the update id lists in DeviceDetails, IntelSoftware and
        /// ScanResults and by the Id of the download and install status records.
        /// </summary>
        public int? Id { get; set; }

        public string? GroupId { get; set; }

        public string? Name { get; set; }

        public string? Version { get; set; }

        /// <summary>
        /// Kept as text exactly as received; nothing here parses it into a date, and the same holds
        /// for HiddenUntil and HiddenDuration.
        /// </summary>
        public string? ReleaseDate { get; set; }

        public long? FileSize { get; set; }

        public string? Description { get; set; }

        public string? LongDescription { get; set; }

        public bool? IsBlockedByDependency { get; set; }

        public bool? PreviouslyDownloaded { get; set; }

        /// <summary>
        /// The shared serializer options have no string enum converter, so this enum arrives as its
        /// numeric value: 0, 1 or 2.
        /// </summary>
        public PreExpandMessageType? ShowMessagePreExpand { get; set; }

        public string? PreExpandMessageTitle { get; set; }

        public string? PreExpandMessageContent { get; set; }

        public string? InstallOptInLabel { get; set; }

        public string? DownloadUrl { get; set; }

        public bool? ShowLaunchMessage { get; set; }

        public string? LaunchMessage { get; set; }

        public bool? IsIgccUpdate { get; set; }

        public string? DcRecordUrl { get; set; }

        public string? HiddenDuration { get; set; }

        public string? HiddenUntil { get; set; }

        public bool? IsBeta { get; set; }
    }
}
