/*
 * Stored form of an install record. It keeps the raw UTC time, an int error code and its formatted
 * text, which InstallHistoryEntry turns into display strings.
 */
using System;

namespace DSAClientCommon.Models
{
    public class PersistentInstallHistoryEntry : InstallHistoryEntryBase
    {
        /// <summary>
        /// Set to the current UTC time at construction unless it is assigned later.
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        public string? LocalizedReleaseDate { get; set; }

        public string? FormattedErrorCode { get; set; }

        public int? ErrorCode { get; set; }
    }
}
