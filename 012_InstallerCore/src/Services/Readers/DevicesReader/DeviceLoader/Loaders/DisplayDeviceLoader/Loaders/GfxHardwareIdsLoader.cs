/*
 * Re-parses a display device's hardware IDs as PCI identifiers, replacing the identifiers loaded
 * earlier with ones of the PCI type.
 */
using System;
using System.Linq;
using Installer.Core.Models.Enums;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.StringToIdentifierConverter;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.DisplayDeviceLoader.Loaders
{
    public class GfxHardwareIdsLoader : IDisplayLoader
    {
        private readonly IStringToIdentifierConverter _stringToIdentifierConverter;

        public GfxHardwareIdsLoader(IStringToIdentifierConverter stringToIdentifierConverter)
        {
            _stringToIdentifierConverter = stringToIdentifierConverter;
        }

        public void Load(DisplayDevice displayDevice)
        {
            if (displayDevice == null)
            {
                throw new ArgumentNullException(nameof(displayDevice));
            }

            // HardwareIds must already be filled, which HardwareIdsLoader guarantees by storing an
            // empty list rather than null. Each identifier is turned back into its string form so
            // the converter can parse it again with the PCI type.
            var hardwareIds = displayDevice.HardwareIds.Select(i => i.ToString());
            
            displayDevice.HardwareIds = _stringToIdentifierConverter
                .Convert(hardwareIds, IdentifierType.PCI);
        }
    }
}
