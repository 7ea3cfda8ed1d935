/*
 * Maps keys to categories of devices for the scan result.
 */
using System.Collections.Generic;

namespace DSAClientCommon.Models
{
    public class DevicesAndDrivers
    {
        public Dictionary<string, Category>? Categories { get; set; }

        /// <summary>
        /// Starts with an empty map so Categories is not null, unless the incoming JSON sets it to
        /// null.
        /// </summary>
        public DevicesAndDrivers()
        {
            Categories = new Dictionary<string, Category>();
        }
    }
}
