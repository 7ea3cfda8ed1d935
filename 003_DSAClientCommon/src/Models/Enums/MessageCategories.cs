/*
 * Message categories with explicit values 0 to 4.
 */
namespace DSAClientCommon.Models.Enums
{
    public enum MessageCategories
    {
        None = 0,
        ArcGraphicsCheck = 1,
        ConfigurationDataError = 2,
        StaleConfigurationData = 3,
        ScanFailure = 4,
    }
}
