/*
 * Reports the download progress of one update, matched to it by Id.
 */
using DSAClientCommon.Models.Enums;

namespace DSAClientCommon.Models
{
    public class DownloadStatus
    {
        public int? Id { get; set; }

        public long? Size { get; set; }

        public long? BytesDownloaded { get; set; }

        public DownloadState? Status { get; set; }
    }
}
