namespace Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.IdentifierTypes
{
    /// <summary>
    /// Represents an unknown for sure type of identifier.
    /// </summary>
    public class UnknownIdentifier : IIdentifier
    {
        
        /// <summary>
        /// Represents an unknown for sure type of identifier.
        /// </summary>
        /// <param name="identifier">As an example take "PCI\VEN_1106&DEV_0AE8&SUBSYS_12320000&REV_02".</param>
        /// <exception cref="ArgumentNullException"></exception>
        public UnknownIdentifier(string identifier)
        {
            _identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
        }
        
        private readonly string _identifier;
        public string Enumerator => _identifier.Split('\\', 2).FirstOrDefault() ?? string.Empty;
        public string UndecodedSpecificIdentifier => _identifier.Split('\\', 2).ElementAtOrDefault(1) ?? string.Empty;
        public override string ToString()
        {
            return _identifier;
        }
    }   
}
