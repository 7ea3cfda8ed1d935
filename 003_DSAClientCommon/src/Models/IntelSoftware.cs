/*
 * Describes installed software in a scan result.
 */
using System.Collections.Generic;

namespace DSAClientCommon.Models
{
    public class IntelSoftware
    {
        public string? Name { get; set; }

        /// <summary>
        /// Get-only, so it always refers to the list created in the constructor; callers add to
        /// that list rather than replacing it.
        /// </summary>
        public List<int> UpdateIds { get; }

        public bool? UpdateApplicable { get; set; }

        public bool? UpToDate { get; set; }

        public string? Version { get; set; }

        public long? Size { get; set; }

        public string? InstallDate { get; set; }

        public bool? NeedsUpdate { get; set; }

        public IntelSoftware()
        {
            UpdateIds = new List<int>();
        }
    }
}
