/*
 * Reads the path of the driver INF a device uses, resolves from it where the driver sits in the
 * driver store, and stores both on the device.
 */
using System;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceDriverStoreLocator;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DevicePropertyLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader.Loaders
{
    public class DriverStoreLocationPathLoader : IBaseLoader
    {
        private readonly IDeviceDriverStoreLocator _deviceDriverStoreLocator;
        private readonly IDevicePropertyGetter _devicePropertyGetter;

        public DriverStoreLocationPathLoader(IDeviceDriverStoreLocator deviceDriverStoreLocator,
            IDevicePropertyGetter devicePropertyGetter)
        {
            _deviceDriverStoreLocator = deviceDriverStoreLocator;
            _devicePropertyGetter = devicePropertyGetter;
        }

        public void LoadProperty(BaseDevice baseDevice)
        {
            if (baseDevice == null)
            {
                throw new ArgumentNullException(nameof(baseDevice));
            }
            
            var inf = _devicePropertyGetter.TryGetProperty<string>(DevicePropertiesRepository.DeviceDriverInfPath, baseDevice.DeviceInfo);

            // Without an INF path neither property is touched, so both keep their previous values
            // instead of being cleared.
            if (inf == null)
            {
                return;
            }
            
            baseDevice.DeviceDriverInfPath = inf;
            // Locate receives the INF value exactly as read from the device property, and its
            // result is stored unchanged.
            baseDevice.DriverStoreLocationPath = _deviceDriverStoreLocator.Locate(inf);
        }
    }
}
