/*
 * Fields shared by the persisted and display forms of an install record. Id is a uint here, while
 * other models use int ids.
 */
namespace DSAClientCommon.Models
{
    public class InstallHistoryEntryBase
    {
        public uint? Id { get; set; }

        public string? Name { get; set; }

        public string? Version { get; set; }

        public string? ReleaseDate { get; set; }

        public long? Size { get; set; }

        public string? Description { get; set; }

        public string? Link { get; set; }

        public string? ErrorCodeLink { get; set; }

        public string? Status { get; set; }
    }
}
