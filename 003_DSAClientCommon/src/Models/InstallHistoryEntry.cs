/*
 * Turns a persisted install record into display form with a localized timestamp string. Every
 * constructor stores a UTC-to-local converter in a static field, and the static
 * GetDisplayTimestamp reads that field. The converter in use is therefore whichever one the most
 * recently built instance supplied, and any parameterless construction, including JSON
 * deserialization, resets it to DateTime.ToLocalTime.
 */
using DSAClientCommon.Models.Enums;
using System;
using System.Globalization;

namespace DSAClientCommon.Models
{
    public class InstallHistoryEntry : InstallHistoryEntryBase
    {
        public string? Timestamp { get; set; }

        public string? ErrorCode { get; set; }

        /// <summary>
        /// Shared by all instances because it is static; overwritten by each constructor.
        /// </summary>
        private static Func<DateTime, DateTime> _getLocalTime;

        public InstallHistoryEntry()
        {
            _getLocalTime = GetLocalTime;
        }

        /// <summary>
        /// Copies fields from the persistent record. ReleaseDate comes from LocalizedReleaseDate,
        /// and ErrorCode comes from the formatted string rather than the int code. Both
        /// constructors copy the same fields, so a change to one must be repeated in the other.
        /// </summary>
        public InstallHistoryEntry(
            PersistentInstallHistoryEntry persistentEntry,
            UserLanguage userLanguage,
            CultureInfo cultureInfo)
        {
            _getLocalTime = GetLocalTime;

            Id = persistentEntry.Id;
            Name = persistentEntry.Name;
            Version = persistentEntry.Version;
            ReleaseDate = persistentEntry.LocalizedReleaseDate;
            Size = persistentEntry.Size;
            Description = persistentEntry.Description;
            Link = persistentEntry.Link;
            Timestamp = GetDisplayTimestamp(persistentEntry.Timestamp, userLanguage, cultureInfo);
            ErrorCode = persistentEntry.FormattedErrorCode;
            ErrorCodeLink = persistentEntry.ErrorCodeLink;
            Status = persistentEntry.Status;
        }

        /// <summary>
        /// Same as the public constructor, but takes the converter as a parameter, so timestamps
        /// can be formatted without depending on the machine's time zone.
        /// </summary>
        internal InstallHistoryEntry(
            PersistentInstallHistoryEntry persistentEntry,
            UserLanguage userLanguage,
            CultureInfo cultureInfo,
            Func<DateTime, DateTime> getLocalTime)
        {
            _getLocalTime = getLocalTime;

            Id = persistentEntry.Id;
            Name = persistentEntry.Name;
            Version = persistentEntry.Version;
            ReleaseDate = persistentEntry.LocalizedReleaseDate;
            Size = persistentEntry.Size;
            Description = persistentEntry.Description;
            Link = persistentEntry.Link;
            Timestamp = GetDisplayTimestamp(persistentEntry.Timestamp, userLanguage, cultureInfo);
            ErrorCode = persistentEntry.FormattedErrorCode;
            ErrorCodeLink = persistentEntry.ErrorCodeLink;
            Status = persistentEntry.Status;
        }

        internal static string GetDisplayTimestamp(
            DateTime utcDateTime,
            UserLanguage userLanguage,
            CultureInfo cultureInfo)
        {
            // Precondition: some constructor must have run first, or this throws
            // ArgumentNullException.
            if (_getLocalTime == null)
            {
                throw new ArgumentNullException(nameof(_getLocalTime) + " is null");
            }
            DateTime localDateTime = _getLocalTime(utcDateTime);

            // Default case: the short date "d" and short time "t" patterns of cultureInfo.
            var displayDate = localDateTime.ToString("d", cultureInfo);
            var displayTime = localDateTime.ToString("t", cultureInfo);

            switch (userLanguage)
            {
                case UserLanguage.ZhCn:
                case UserLanguage.ZhTw:
                    // Date uses the invariant culture, giving a four-digit year and two-digit
                    // month and day separated by slashes. Time puts cultureInfo's AM/PM designator
                    // first, so a local 14:05 shows as that designator followed by 2:05.
                    displayDate = localDateTime.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                    displayTime = localDateTime.ToString("tt h:mm", cultureInfo);
                    break;
                case UserLanguage.Th:
                    // The invariant culture formats with the Gregorian calendar, whatever calendar
                    // cultureInfo uses. Time is 24-hour with a fixed Thai suffix, so a local 14:05
                    // becomes 14:05 followed by the suffix.
                    displayDate = localDateTime.ToString("dd/M/yyyy", CultureInfo.InvariantCulture);
                    displayTime = $"{localDateTime:H:mm} น";
                    break;
            }

            var displayTimestamp = $"{displayDate} {displayTime}";

            return displayTimestamp;
        }

        /// <summary>
        /// ToLocalTime treats a value whose Kind is Unspecified as UTC and returns a Local value
        /// unchanged.
        /// </summary>
        private DateTime GetLocalTime(DateTime dateTime)
        {
            return dateTime.ToLocalTime();
        }
    }
}
