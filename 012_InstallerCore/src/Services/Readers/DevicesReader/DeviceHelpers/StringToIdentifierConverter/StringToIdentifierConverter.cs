/*
 * Turns a set of identifier strings into identifiers of one requested type, dropping every string
 * for which the factory returns null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.Factory;
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.IdentifierTypes;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.StringToIdentifierConverter
{
    public class StringToIdentifierConverter : IStringToIdentifierConverter
    {
        private readonly IIdentifierFactory _identifierFactory;

        public StringToIdentifierConverter(IIdentifierFactory identifierFactory)
        {
            _identifierFactory = identifierFactory;
        }

        public IList<IIdentifier> Convert(IEnumerable<string> identifiers, IdentifierType identifierType)
        {
            try
            {
                // The bag collects results from the parallel workers, so the returned list has no
                // fixed order and may differ between runs for the same input. Duplicate strings in
                // the input become separate identifiers.
                var specificIds = new ConcurrentBag<IIdentifier>();
                Parallel.ForEach(identifiers, id =>
                {
                    var identifier = _identifierFactory.CreateIdentifier(id, identifierType);
                    
                    if (identifier != null)
                    {
                        specificIds.Add(identifier);
                    }
                });

                return specificIds.ToList();
            }
            catch (Exception ex)
            {
                // Errors from worker threads arrive as AggregateException, and a null identifiers
                // sequence makes Parallel.ForEach throw ArgumentNullException. Both are logged and
                // rethrown.
                Logger.Exception(ex, "Something went wrong while converting string to pci identifier.");
                throw;
            }
        }
    }
}
