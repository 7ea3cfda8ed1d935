// ReSharper disable once CheckNamespace
namespace DSAIntegration.Models.Delegates
{
    public delegate void DownloadPackageStatusCallback(uint packageId, uint percentComplete);
}
