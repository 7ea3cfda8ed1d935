/*
 * Sets a display device's graphics type (integrated, discrete or unknown) by delegating to the
 * device type definer, which reads it from the device's registry settings.
 */
using System;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.GfxDeviceTypeDefiner;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.DisplayDeviceLoader.Loaders
{
    public class GfxDeviceTypeLoader : IDisplayLoader
    {
        private readonly IGfxDeviceTypeDefiner _gfxDeviceTypeDefiner;

        public GfxDeviceTypeLoader(IGfxDeviceTypeDefiner gfxDeviceTypeDefiner)
        {
            _gfxDeviceTypeDefiner = gfxDeviceTypeDefiner;
        }

        public void Load(DisplayDevice displayDevice)
        {
            if (displayDevice == null)
            {
                throw new ArgumentNullException(nameof(displayDevice));
            }

            // Define catches its own failures and returns Unknown, so this assignment always
            // happens for a non-null device.
            displayDevice.GraphicsDeviceType = _gfxDeviceTypeDefiner.Define(displayDevice);
        }
    }
}
