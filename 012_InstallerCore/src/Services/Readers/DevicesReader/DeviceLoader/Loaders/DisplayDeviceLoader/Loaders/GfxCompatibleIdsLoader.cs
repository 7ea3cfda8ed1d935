/*
 * Reads the device's compatible ID strings and stores them on the display device as PCI
 * identifiers, leaving the existing value alone when the property yields nothing.
 */
using System;
using System.Collections.Generic;
using Installer.Core.Models.Enums;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DevicePropertyLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.StringToIdentifierConverter;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.DisplayDeviceLoader.Loaders
{
    public class GfxCompatibleIdsLoader : IDisplayLoader
    {
        private readonly IDevicePropertyGetter _devicePropertyGetter;
        private readonly IStringToIdentifierConverter _stringToIdentifierConverter;

        public GfxCompatibleIdsLoader(IDevicePropertyGetter devicePropertyGetter,
            IStringToIdentifierConverter stringToIdentifierConverter)
        {
            _devicePropertyGetter = devicePropertyGetter;
            _stringToIdentifierConverter = stringToIdentifierConverter;
        }

        public void Load(DisplayDevice displayDevice)
        {
            if (displayDevice == null)
            {
                throw new ArgumentNullException(nameof(displayDevice));
            }

            var compatibleIds = _devicePropertyGetter.TryGetProperty<IEnumerable<string>>(
                DevicePropertiesRepository.DeviceCompatibleIds, displayDevice.DeviceInfo);
            // A null result counts as "no value", so CompatibleIds keeps whatever it held before
            // instead of being set to an empty list.
            if (compatibleIds == null)
            {
                return;
            }

            // Strings the factory cannot turn into a PCI identifier are dropped by the converter,
            // and because the conversion runs in parallel, the list order need not match the
            // property's order.
            displayDevice.CompatibleIds = _stringToIdentifierConverter.Convert(compatibleIds, IdentifierType.PCI);
        }
    }
}
