/*
 * Picks a human-readable name for a device: the friendly name when one is available, otherwise the
 * device description.
 */
using System;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DevicePropertyLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader.Loaders
{
    public class DisplayNameLoader : IBaseLoader
    {
        private readonly IDevicePropertyGetter _devicePropertyGetter;

        public DisplayNameLoader(IDevicePropertyGetter devicePropertyGetter)
        {
            _devicePropertyGetter = devicePropertyGetter;
        }

        public void LoadProperty(BaseDevice baseDevice)
        {
            if (baseDevice == null)
            {
                throw new ArgumentNullException(nameof(baseDevice));
            }
            
            var friendlyName = _devicePropertyGetter.TryGetProperty<string>(
                DevicePropertiesRepository.DeviceFriendlyName, baseDevice.DeviceInfo);

            // default(string) is null, so only a missing friendly name falls back, while an empty
            // friendly name is kept as the display name. The description is then stored even if it
            // is null too.
            if (friendlyName == default(string))
            {
                var deviceDesc = _devicePropertyGetter.TryGetProperty<string>(
                    DevicePropertiesRepository.DeviceDesc, baseDevice.DeviceInfo);
                
                baseDevice.DisplayName = deviceDesc;
                
                return;
            }

            baseDevice.DisplayName = friendlyName;
        }
    }
}
