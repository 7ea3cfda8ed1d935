/*
 * Declares a callback that reports install status for a package.
 */
namespace DSAIntegration.Models.Delegates
{
    /// <summary>
    /// The void return means handlers cannot send a result back to the caller.
    /// </summary>
    public delegate void InstallPackageStatusCallback(uint packageId, bool started);
}
