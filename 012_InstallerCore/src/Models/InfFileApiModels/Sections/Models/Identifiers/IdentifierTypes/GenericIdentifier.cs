/*
 * Wraps a raw hardware identifier that has no more specific type, keeping the text for ToString
 * and reading a hexadecimal number from it once the PNP enumerator text is removed.
 */
using System;
using System.Globalization;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.IdentifierTypes;

public class GenericIdentifier(string identifier) : IIdentifier
{
    private readonly string _identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));

    public string Enumerator => IdentifierType.PNP.ToString();

    public int? PnpBusSpecific
    {
        get
        {
            // Every case-insensitive occurrence of the enumerator name is removed, then leading
            // backslashes, so "PNP\0A03" becomes "0A03" and parses as hex to 2563; text left over
            // that does not parse logs a warning and yields null.
            var plainValue = _identifier.Replace(Enumerator, string.Empty,
                StringComparison.OrdinalIgnoreCase).TrimStart('\\');

            if (int.TryParse(plainValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var val))
            {
                return val;
            }
            
            Logger.Warning("Cannot extract pnp bus specific identifier. " +
                           $"Identifier = \"{_identifier ?? "NULL"}\".");
            return null;
        }
    }

    public override string ToString()
    {
        return _identifier;
    }
}
