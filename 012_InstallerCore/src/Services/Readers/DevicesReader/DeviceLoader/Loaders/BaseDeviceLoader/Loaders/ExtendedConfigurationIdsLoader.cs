/*
 * Reads a device's extended configuration ID strings and parses each one into an entry that
 * exposes its parts. Each string is split on commas into the published INF name with matching
 * device ID, the INF section, a date and a version. The first field is split again on a colon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DevicePropertyLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader.Loaders
{
    public class ExtendedConfigurationIdsLoader : IBaseLoader
    {
        private readonly IDevicePropertyGetter _devicePropertyGetter;

        public ExtendedConfigurationIdsLoader(IDevicePropertyGetter devicePropertyGetter)
        {
            _devicePropertyGetter = devicePropertyGetter;
        }

        public void LoadProperty(BaseDevice baseDevice)
        {
            try
            {
                if (baseDevice == null)
                {
                    throw new ArgumentNullException(nameof(baseDevice));
                }

                var extendedConfigurationIds = _devicePropertyGetter.TryGetProperty<IEnumerable<string>>(
                    DevicePropertiesRepository.DeviceExtendedConfigurationIds, baseDevice.DeviceInfo);
                // A null result leaves ExtendedConfigurationIds unchanged rather than empty.
                if (extendedConfigurationIds == null)
                {
                    return;
                }

                // ToList parses every entry immediately, so any parsing exception surfaces inside
                // this try and is logged before being rethrown.
                var entries = extendedConfigurationIds.Select(i => new ExtendedConfigurationEntry(i))
                    .ToList();

                baseDevice.ExtendedConfigurationIds = entries;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, "Something went wrong while loading HardwareIds property.");
                throw;
            }
        }
    }

    /// <summary>
    /// Splits one raw value into fields and leaves every missing field null. For example, a:b,c,d,e
    /// gives PublishedOEMInfFileName a, MatchingDeviceId b, InfSection c, InfDate d and InfVersion
    /// e. A value with no comma or colon fills only PublishedOEMInfFileName.
    /// </summary>
    public class ExtendedConfigurationEntry
    {
        public ExtendedConfigurationEntry(string rawValue)
        {
            RawValue = rawValue;

            // A null rawValue throws here. Any fields after the fourth comma are ignored.
            var splitted = rawValue.Split(',');

            var publishedInfFileNameAndMatchingDeviceId = splitted.ElementAtOrDefault(0)?.Split(':');

            PublishedOEMInfFileName =
                publishedInfFileNameAndMatchingDeviceId?.ElementAtOrDefault(0);
            MatchingDeviceId = publishedInfFileNameAndMatchingDeviceId?.ElementAtOrDefault(1);

            InfSection = splitted.ElementAtOrDefault(1);
            InfDate = splitted.ElementAtOrDefault(2);
            InfVersion = splitted.ElementAtOrDefault(3);
        }

        public string RawValue { get; }

        public string? PublishedOEMInfFileName { get; }

        public string? MatchingDeviceId { get; }

        public string? InfSection { get; }

        public string? InfDate { get; }

        public string? InfVersion { get; }
    }
}
