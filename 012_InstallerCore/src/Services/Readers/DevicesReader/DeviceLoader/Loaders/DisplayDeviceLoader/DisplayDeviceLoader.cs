/*
 * Fills in a display device by running every injected display loader on it in turn, after checking
 * that the generic device passed in really is a DisplayDevice. All loaders write into the same
 * instance, so a later loader sees what earlier ones stored. Any failure is logged and rethrown,
 * which stops the remaining loaders.
 */
using System;
using System.Collections.Generic;
using Installer.Core.Models.Enums;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.DisplayDeviceLoader.Loaders;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.DisplayDeviceLoader
{
    public class DisplayDeviceLoader : ILoader
    {
        private readonly IEnumerable<IDisplayLoader> _displayLoaders;

        public DisplayDeviceLoader(IEnumerable<IDisplayLoader> displayLoaders)
        {
            _displayLoaders = displayLoaders;
        }

        /// <summary>
        /// The device setup class this loader is registered for.
        /// </summary>
        public DeviceSetupClassType LoaderTarget => DeviceSetupClassType.Display;

        public void Load(IDevice device)
        {
            try
            {
                var displayDevice = device as DisplayDevice;
                if (displayDevice == null)
                {
                    throw new ArgumentException("The provided device is in wrong format.");
                }

                // Loaders run in the enumeration order of the injected collection, and each one
                // mutates the shared displayDevice.
                foreach (var displayLoader in _displayLoaders)
                {
                    displayLoader.Load(displayDevice);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while loading \"DisplayDevice\".");
                throw;
            }
        }
    }
}
