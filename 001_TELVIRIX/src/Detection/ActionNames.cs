/*
 * Lists the detection action kinds, each fixed to an explicit integer from 1 to 15.
 */
namespace TELVIRIX.Detection
{
    public enum ActionNames
    {
        ProgramsAndFeatures = 1,
        Steam = 2,
        EAApp = 3,
        RegkeyPath = 4,
        UbisoftConnect = 5,
        ProgramsAndFeaturesSearch = 6,
        Battlenet = 7,
        Epic = 8,
        Wargaming = 9,
        WindowsGameMode = 10,
        DefaultInstallPath = 11,
        /// <summary>
        /// No member has the value 12, so casting 12 to this enum gives a value with no name.
        /// </summary>
        Gog = 13,
        AppxPackage = 14,
        UL3DMarkBenchmark = 15,
    }
}
