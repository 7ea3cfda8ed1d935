/*
 * Parses one target OS decoration from a Manufacturer directive into its parts. The constructor
 * stores the raw identifier and splits it at once. Each part is taken by its position, and parts
 * absent from the string stay null.
 */
using TextRemover = Installer.Core.Services.GeneralHelpers.TextHelpers.TextRemover;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfFileApiModels.Sections.Manufacturer
{
    public class TargetOSVersion
    {
        public TargetOSVersion(string? targetOsId)
        {
            TargetOSIdentifier = targetOsId;
            SetProperties();
        }
        
        /// <summary>
        /// Case-insensitive prefix test that ManufacturerEntry uses to keep only decorations
        /// beginning with Constants.NTBasedSystem.
        /// </summary>
        public static Predicate<string> Condition => id => id.StartsWith(Installer.Core.Constants.NTBasedSystem, StringComparison.OrdinalIgnoreCase);
        public string? ModelsSectionName { get; set; }
        public string? TargetOSIdentifier { get; set; }
        public string? CpuArchitecture { get; set; }
        public string? OSMajorVersion { get; set; }
        public string? OSMinorVersion { get; set; }
        public string? ProductType { get; set; }
        public string? SuiteMask { get; set; }
        public string? BuildNumber { get; set; }

        private void SetProperties()
        {
            var targetOSStr = new string(TargetOSIdentifier);
            try
            {
                // Example: the NTBasedSystem prefix followed by amd64, then the separator, 10, the
                // separator and 0, gives CpuArchitecture amd64, OSMajorVersion 10 and
                // OSMinorVersion 0, and leaves ProductType, SuiteMask and BuildNumber null.
                var splitted = targetOSStr.Split(Installer.Core.Constants.TargetOsVersionSeparator).ToArray();
                if (splitted != null)
                {
                    CpuArchitecture = new TextRemover.TextRemover().RemoveStringFromString(splitted.ElementAtOrDefault(0), Installer.Core.Constants.NTBasedSystem);
                    OSMajorVersion = splitted.ElementAtOrDefault(1);
                    OSMinorVersion = splitted.ElementAtOrDefault(2);
                    ProductType = splitted.ElementAtOrDefault(3);
                    SuiteMask = splitted.ElementAtOrDefault(4);
                    BuildNumber = splitted.ElementAtOrDefault(5);
                }
            }
            catch (Exception e)
            {
                // Parsing errors are logged together with the raw identifier and are not rethrown,
                // so the object is still constructed.
                Logger.Exception(e, $"{nameof(TargetOSIdentifier)} = \"{targetOSStr}\"");
            }
        }
    }
}
