namespace DSAIntegration
{
    /// <summary>
    /// Indicates that the caller wishes to cancel the download. Return non-zero to cancel.
    /// </summary>
    public delegate int DownloadPackageCallback();
}
