/*
 * The PROCESS inputs that 019 ProcessAnalyzerTask reads: one sample of one running process
 * (privateData tells the process instances apart).
 */
using System;

namespace AnalyzerTestSupport
{
    public partial class CollectorDbBuilder
    {
        /// <summary>
        /// Process inputs share one library name, so every process sample of a session writes under
        /// a single input_libraries row.
        /// </summary>
        public const string ProcessLibrary = "PROCESS";

        /// <summary>
        /// Writes nine counters for one process sample, all at localTime and all with the same
        /// privateData, so the rows of one process instance can be matched; names and version go to
        /// STRING, start time, running time and working-set sizes to ULL, and CPU seconds to
        /// DOUBLE. worksetKb and peakWorksetKb default to 0, so their rows are still written when a
        /// test leaves them out.
        /// </summary>
        public CollectorDbBuilder AddProcessSample(int sessionId, DateTime localTime, string privateData, string execName, string fileName, string version,
            long startTimeUnix, long runningMs, double userSecs, double kernelSecs, long worksetKb = 0, long peakWorksetKb = 0)
        {
            AddString(sessionId, ProcessLibrary, "OS::PROCESS:EXECNAME::", localTime, execName, privateData);
            AddString(sessionId, ProcessLibrary, "OS::PROCESS:FILENAME::", localTime, fileName, privateData);
            AddString(sessionId, ProcessLibrary, "OS::PROCESS:VERSION::", localTime, version, privateData);
            // startTimeUnix is stored as given; no conversion from a DateTime happens here.
            AddUll(sessionId, ProcessLibrary, "OS::PROCESS:START_TIME::", localTime, startTimeUnix, privateData);
            AddUll(sessionId, ProcessLibrary, "OS::PROCESS:RUNNING_TIME:MS:", localTime, runningMs, privateData);
            AddUll(sessionId, ProcessLibrary, "OS::PROCESS:WORKSET_SIZE:KBYTES:", localTime, worksetKb, privateData);
            AddUll(sessionId, ProcessLibrary, "OS::PROCESS:PEAK_WORKSET_SIZE:KBYTES:", localTime, peakWorksetKb, privateData);
            AddDouble(sessionId, ProcessLibrary, "OS::PROCESS:USER:SECS:", localTime, userSecs, privateData);
            return AddDouble(sessionId, ProcessLibrary, "OS::PROCESS:KERNEL:SECS:", localTime, kernelSecs, privateData);
        }
    }
}
