/*
 * The ACPI PHAT inputs that 006 PhatAnalyzerTask reads: the collection and boot timestamps
 * (ULL), the table's hash and file name (STRING), once per session.
 */
using System;

namespace AnalyzerTestSupport
{
    public partial class CollectorDbBuilder
    {
        public const string PhatLibrary = "PHAT";

        public CollectorDbBuilder AddPhat(int sessionId, DateTime localTime, long collectionTimestamp, long bootTimestamp, string hash, string fileName)
        {
            AddUll(sessionId, PhatLibrary, "HW:FW:ACPI:PHAT_COLLTIMESTAMP::", localTime, collectionTimestamp);
            AddUll(sessionId, PhatLibrary, "HW:FW:ACPI:PHAT_BOOTTIMESTAMP::", localTime, bootTimestamp);
            AddString(sessionId, PhatLibrary, "HW:FW:ACPI:PHAT_HASH::", localTime, hash);
            return AddString(sessionId, PhatLibrary, "HW:FW:ACPI:PHAT_FILENAME::", localTime, fileName);
        }
    }
}
