/*
 * Populates the common properties of any device by running each injected base loader on the same
 * instance in sequence. The loaders write into the shared object. The first exception is logged
 * and rethrown, which leaves the later properties unloaded.
 */
using System;
using System.Collections.Generic;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader.Loaders;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader
{
    public class BaseDeviceLoader : IBaseDeviceLoader
    {
        private readonly IEnumerable<IBaseLoader> _baseLoaders;

        public BaseDeviceLoader(IEnumerable<IBaseLoader> baseLoaders)
        {
            _baseLoaders = baseLoaders;
        }

        public void Load(BaseDevice baseDevice)
        {
            try
            {
                // No null check happens here, because each loader rejects a null device itself.
                foreach (var baseLoader in _baseLoaders)
                {
                    baseLoader.LoadProperty(baseDevice);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while loading \"BaseDevice\".");
                throw;
            }
        }
    }
}
