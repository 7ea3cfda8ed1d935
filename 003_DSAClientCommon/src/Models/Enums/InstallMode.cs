/*
 * Install modes numbered from 0 to 3 in declaration order.
 */
namespace DSAClientCommon.Models.Enums
{
    public enum InstallMode
    {
        Default = 0,
        Clean,
        Express,
        Custom
    }
}
