/*
 * Download states with explicit numbers that leave gaps: 2, 6, 7 and 8 are unused.
 */
namespace DSAClientCommon.Models.Enums
{
    public enum DownloadState
    {
        Unstarted = 0,
        Failed = 1,
        Downloading = 3,
        Stopped = 4,
        Downloaded = 5,
        Cancelled = 9,
        Unavailable = 10,
        Timeout = 11,
        WriteError = 12,
        OutOfDiskSpace = 13
    }
}
