/*
 * Describes one drive by a caption and a list of string property maps.
 */
using System.Collections.Generic;

namespace DSAClientCommon.Models
{
    public class DriveDetails
    {
        public string? Caption { get; set; }

        public List<Dictionary<string, string>> Properties { get; set; }

        /// <summary>
        /// Properties starts as an empty list, so code can add to it without a null check.
        /// </summary>
        public DriveDetails()
        {
            Properties = new List<Dictionary<string, string>>();
        }
    }
}
