/*
 * Groups devices under one display name; DevicesAndDrivers holds these categories keyed by string.
 */
using System.Collections.Generic;

namespace DSAClientCommon.Models
{
    public class Category
    {
        public string? Name { get; set; }

        public List<DeviceDetails>? Devices { get; set; }
    }
}
