namespace Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.IdentifierTypes;

/// <summary>
/// A device identifier (hardware or compatible id); ToString gives the identifier text.
/// </summary>
public interface IIdentifier
{
    /// <summary>The bus enumerator, the text before the first backslash (e.g. PCI).</summary>
    string Enumerator { get; }
}
