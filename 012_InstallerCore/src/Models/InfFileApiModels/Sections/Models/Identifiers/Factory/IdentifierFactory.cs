/*
 * Builds IIdentifier objects from device identifier strings. One overload takes the identifier
 * type from the caller. The other reads the type from the text before the first backslash and
 * matches it to an IdentifierType name. Both return null for null or empty input. After logging,
 * both also return null for any exception, including an enum value that has no matching class.
 */
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.IdentifierTypes;
using Installer.Core.Utilities.Logging;
using File = System.IO.File;

namespace Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.Factory
{
    public class IdentifierFactory : IIdentifierFactory
    {
        /// <summary>
        /// The enum values are listed once and reused by GetIdentifierType.
        /// </summary>
        private static readonly IList<IdentifierType> IdentifierTypes = Enum.GetValues(typeof(IdentifierType)).Cast<IdentifierType>().ToList();
        /// <summary>
        /// Uses the given type as it is, without checking it against the identifier's own prefix.
        /// </summary>
        public IIdentifier? CreateIdentifier(string? identifier, IdentifierType identifierType)
        {
            try
            {
                if (string.IsNullOrEmpty(identifier)) return null;

                // Any IdentifierType value outside these three cases throws, and the catch turns
                // that into a logged null.
                return identifierType switch
                {
                    IdentifierType.PNP => new GenericIdentifier(identifier),
                    IdentifierType.PCI => new PciDeviceIdentifier(identifier),
                    IdentifierType.Unknown => new UnknownIdentifier(identifier),
                    _ => throw new NotSupportedException($"The specified identifier is not implemented. Identifier = \"{identifier}\"."),
                };
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong while creating identifier in {nameof(IdentifierFactory)} with known identifier type. Identifier = \"{identifier ?? ConstNames.NULL}\".");
            }

            return null;
        }

        public IIdentifier? CreateIdentifier(string? identifier)
        {
            try
            {
                if (string.IsNullOrEmpty(identifier)) return null;
                
                // Example: PCI\VEN_1106&DEV_0AE8 gives the enumerator PCI, which matches
                // IdentifierType.PCI and is built as a PciDeviceIdentifier. A string with no
                // backslash uses the whole string as the enumerator.
                var enumerator = identifier.Split(ConstNames.BackSlash).First();
                var identifierType = GetIdentifierType(enumerator);
                
                return identifierType switch
                {
                    IdentifierType.PNP => new GenericIdentifier(identifier),
                    IdentifierType.PCI => new PciDeviceIdentifier(identifier),
                    IdentifierType.Unknown => new UnknownIdentifier(identifier),
                    _ => throw new NotSupportedException($"The specified identifier is not implemented. Identifier = \"{identifier}\"."),
                };
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong while creating identifier in {nameof(IdentifierFactory)}. Identifier = \"{identifier ?? ConstNames.NULL}\".");
            }
            
            return null;
        }

        /// <summary>
        /// Compares each enum name with the enumerator, ignoring case. When nothing matches it
        /// falls back to IdentifierType.Unknown, so an unrecognised prefix becomes an
        /// UnknownIdentifier.
        /// </summary>
        private static IdentifierType GetIdentifierType(string enumerator)
        {
            try
            {
                foreach (var type in IdentifierTypes)
                {
                    if (type.ToString().Equals(enumerator, StringComparison.OrdinalIgnoreCase))
                    {
                        return type;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong while getting identifier type. Enumerator = \"{enumerator ?? ConstNames.NULL}\".");
            }

            return IdentifierType.Unknown;
        }
    }
}
