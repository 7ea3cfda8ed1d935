/*
 * The crash-log tool's output that 007 CrashlogAnalyzerTask reads: a STRING counter of the input
 * library ICL, its value the console output and its private data the exit code.
 */
using System;

namespace AnalyzerTestSupport
{
    public partial class CollectorDbBuilder
    {
        public const string CrashlogLibrary = "ICL";

        public CollectorDbBuilder AddCrashlogOutput(int sessionId, DateTime localTime, int exitCode, string consoleOutput)
        {
            return AddString(sessionId, CrashlogLibrary, "ICL:::CONSOLE_OUTPUT::", localTime, consoleOutput, exitCode.ToString());
        }
    }
}
