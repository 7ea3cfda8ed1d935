/*
 * Reads the device's problem code from its properties and stores it on the device as an int.
 */
using System;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DevicePropertyLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader.Loaders
{
    public class DeviceProblemCodeLoader : IBaseLoader
    {
        private readonly IDevicePropertyGetter _devicePropertyGetter;

        public DeviceProblemCodeLoader(IDevicePropertyGetter devicePropertyGetter)
        {
            _devicePropertyGetter = devicePropertyGetter;
        }

        public void LoadProperty(BaseDevice baseDevice)
        {
            if (baseDevice == null)
            {
                throw new ArgumentNullException(nameof(baseDevice));
            }

            // Convert.ToInt32 on a uint is checked: a value above int.MaxValue throws
            // OverflowException instead of wrapping to a negative number. Any value up to
            // int.MaxValue is kept as is, so a code of 28 stays 28.
            baseDevice.DeviceProblemCode = Convert.ToInt32(
                _devicePropertyGetter.TryGetProperty<uint>(DevicePropertiesRepository.DeviceProblemCode,
                    baseDevice.DeviceInfo));
        }
    }
}
