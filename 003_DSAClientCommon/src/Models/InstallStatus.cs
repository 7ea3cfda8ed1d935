/*
 * Reports the install outcome of one update, matched to it by Id.
 */
using DSAClientCommon.Models.Enums;

namespace DSAClientCommon.Models
{
    public class InstallStatus
    {
        public int? Id { get; set; }

        public InstallationStatus? Status { get; set; }

        public string? ErrorCode { get; set; }
    }
}
