/*
 * Decides whether a device comes from Intel. It matches the device's hardware IDs against
 * Constants.IntelManufacturerId, or its manufacturer name against any entry of
 * Constants.IntelManufacturerNames. Both tests are case-insensitive substring matches.
 */
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.Services.Readers.Helpers.ManufacturerDefiner
{
    public class ManufacturerDefiner : IManufacturerDefiner
    {
        public bool IsIntelDevice(IDevice device)
        {
            if (device != null)
            {
                // The ID test runs first; the name is checked only when no hardware ID matches. A
                // null device gives false.
                return IsIntelManufacturerId(device.HardwareIds.Select(i => i.ToString()!))
                    || IsIntelManufacturerName(device.Manufacturer)
                    ;
            }

            return false;
        }

        /// <summary>
        /// A null manufacturer name yields false for every entry, through the ?? false.
        /// </summary>
        public bool IsIntelManufacturerName(string manufacturerName) => Constants.IntelManufacturerNames.Any(n => manufacturerName?.Contains(n, System.StringComparison.OrdinalIgnoreCase) ?? false);

        public bool IsIntelManufacturerId(IEnumerable<string> hardwareIds) => hardwareIds.Any(id => id.Contains(Constants.IntelManufacturerId, System.StringComparison.OrdinalIgnoreCase));
    }
}
