/*
 * Turns device identifier text into an identifier model, with the enumerator type given or left to
 * the factory. Both overloads may return null.
 */
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.IdentifierTypes;

namespace Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.Factory;

public interface IIdentifierFactory
{
    IIdentifier? CreateIdentifier(string? identifier, IdentifierType identifierType);
    IIdentifier? CreateIdentifier(string? identifier);
}
