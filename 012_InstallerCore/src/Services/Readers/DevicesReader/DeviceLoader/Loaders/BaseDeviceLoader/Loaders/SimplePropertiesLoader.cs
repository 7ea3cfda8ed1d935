/*
 * Copies four string properties straight from the device into the model: instance path, driver
 * key, manufacturer and driver version.
 */
using System;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DevicePropertyLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader.Loaders
{
    public class SimplePropertiesLoader : IBaseLoader
    {
        private readonly IDevicePropertyGetter _devicePropertyGetter;

        public SimplePropertiesLoader(IDevicePropertyGetter devicePropertyGetter)
        {
            _devicePropertyGetter = devicePropertyGetter;
        }

        public void LoadProperty(BaseDevice baseDevice)
        {
            if (baseDevice == null)
            {
                throw new ArgumentNullException(nameof(baseDevice));
            }

            // Each field is set to whatever TryGetProperty returns, with no fallback, so an
            // unreadable property overwrites the field rather than keeping an earlier value. The
            // four reads are independent, so their order does not matter.
            baseDevice.DeviceInstancePath = _devicePropertyGetter.TryGetProperty<string>(
                DevicePropertiesRepository.DeviceInstanceId, baseDevice.DeviceInfo);
            
            baseDevice.DriverKey =
                _devicePropertyGetter.TryGetProperty<string>(DevicePropertiesRepository.DeviceDriver,
                    baseDevice.DeviceInfo);

            baseDevice.Manufacturer =
                _devicePropertyGetter.TryGetProperty<string>(DevicePropertiesRepository.DeviceManufacturer,
                    baseDevice.DeviceInfo);

            baseDevice.Version =
                _devicePropertyGetter.TryGetProperty<string>(DevicePropertiesRepository.DeviceDriverVersion,
                    baseDevice.DeviceInfo);
        }
    }
}
