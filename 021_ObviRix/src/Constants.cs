/*
 * Holds file-size and event-count bounds and event identifiers as enum values.
 */
namespace ObviRix
{
    public enum Constants
    {
        /// <summary>
        /// Byte counts, so 4 MiB is 4194304; 40 MiB still fits the enum's int type.
        /// </summary>
        MinEtlFileSize = 4 * 1024 * 1024,
        MaxEtlFileSize = 40 * 1024 * 1024,

        MinEventsCount = 0,
        MaxEventsCount = 60 * 1000
    }

    public enum Events
    {
        EventId_1 = 1,
        EventId_2,
        EventId_4 = 4,
        /// <summary>
        /// Implicitly 5, one after EventId_4, just as EventId_2 is 2, so 3 is skipped.
        /// </summary>
        EventId_5
    }
}
