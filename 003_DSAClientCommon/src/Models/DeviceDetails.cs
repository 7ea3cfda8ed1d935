/*
 * Describes one device in a scan result. Children holds nested DeviceDetails, so devices form a
 * tree of any depth. The three property lists and each drive's properties are lists of
 * string-to-string maps, so the JSON must supply every value as a string.
 */
using System.Collections.Generic;

namespace DSAClientCommon.Models
{
    public class DeviceDetails
    {
        public string? Name { get; set; }

        public List<int>? UpdateIds { get; set; }

        public int? UpdateType { get; set; }

        public bool? UpdateApplicable { get; set; }

        public bool? UpToDate { get; set; }

        public bool? NeedsUpdate { get; set; }

        public bool? ShowMessage { get; set; }

        public string? Message { get; set; }

        public string? CurrentDriverVersion { get; set; }

        public List<Dictionary<string, string>>? DriverProperties { get; set; }

        public List<Dictionary<string, string>>? FirmwareProperties { get; set; }

        public List<Dictionary<string, string>>? Properties { get; set; }

        public List<DriveDetails>? Drives { get; set; }

        public List<DeviceDetails>? Children { get; set; }
    }
}
