/*
 * Reads a device's hardware ID strings and turns each into an identifier through the identifier
 * factory, keeping only those the factory accepts. Conversion runs in parallel, and the resulting
 * list replaces HardwareIds. A missing property yields an empty list rather than null, so later
 * readers of HardwareIds, such as the display loaders, can enumerate it safely.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.Factory;
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.IdentifierTypes;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DevicePropertyLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader.Loaders
{
    public class HardwareIdsLoader : IBaseLoader
    {
        private readonly IDevicePropertyGetter _devicePropertyGetter;
        private readonly IIdentifierFactory _identifierFactory;

        public HardwareIdsLoader(IDevicePropertyGetter devicePropertyGetter, IIdentifierFactory identifierFactory)
        {
            _devicePropertyGetter = devicePropertyGetter;
            _identifierFactory = identifierFactory;
        }

        public void LoadProperty(BaseDevice baseDevice)
        {
            try
            {
                if (baseDevice == null)
                {
                    throw new ArgumentNullException(nameof(baseDevice));
                }
            
                var hardwareIds =
                    _devicePropertyGetter.TryGetProperty<IEnumerable<string>>(
                        DevicePropertiesRepository.DeviceHardwareIds, baseDevice.DeviceInfo);

                // With this substitution HardwareIds is always replaced and never left null,
                // unlike loaders that return early on a missing property.
                if (hardwareIds == null)
                {
                    hardwareIds = new List<string>();
                }

                // The bag is needed because the lambda adds from several threads. Its order is not
                // the input order, so the stored list can differ in order from the property's own
                // listing.
                var specificIds = new ConcurrentBag<IIdentifier>();
                Parallel.ForEach(hardwareIds, id =>
                {
                    // The factory is called without an identifier type here, unlike in
                    // StringToIdentifierConverter. A null result means the string is skipped.
                    var identifier = _identifierFactory.CreateIdentifier(id);
                    
                    if (identifier != null)
                    {
                        specificIds.Add(identifier);
                    }
                });
                
                baseDevice.HardwareIds = specificIds.ToList();
            }
            catch (Exception ex)
            {
                // An exception thrown by the factory on any worker thread arrives wrapped in an
                // AggregateException, which is logged and rethrown.
                Logger.Exception(ex, "Something went wrong while loading HardwareIds property.");
                throw;
            }
        }
    }
}
