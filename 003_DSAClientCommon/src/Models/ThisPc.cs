/*
 * Holds identifying details of the computer as string maps for the BIOS, motherboard and operating
 * system.
 */
using System.Collections.Generic;

namespace DSAClientCommon.Models
{
    public class ThisPc
    {
        /// <summary>
        /// All three maps start empty and non-null, but their public setters let the JSON replace
        /// them, including with null.
        /// </summary>
        public ThisPc()
        {
            Bios = new Dictionary<string, string>();
            Motherboard = new Dictionary<string, string>();
            OperatingSystem = new Dictionary<string, string>();
        }

        public string? Name { get; set; }

        public Dictionary<string, string> Bios { get; set; }

        public Dictionary<string, string> Motherboard { get; set; }

        public Dictionary<string, string> OperatingSystem { get; set; }
    }
}
