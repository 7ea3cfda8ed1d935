/*
 * Drives SOLLETIXEvents directly: payloads go in through ProcessSOLLETIXEvent, which counts
 * rejected ones in a ref counter, and Analyze then writes the report kinds for the session's
 * interval. One test checks all six reports for a mixed stream. Another checks that malformed or
 * incomplete input is counted as bad and leaves no event or data report. A third checks that
 * ObviRixTask logs an unreadable ETL file instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using AnalyzerTestSupport;
using Xunit;

namespace ObviRix.Tests
{
    public class ObviRixTests
    {
        private const string Guid = "6f1c2d3e-1111-2222-3333-444455556666";
        private static readonly DateTime OpenUtc = new DateTime(2024, 3, 4, 8, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// T0 is ten minutes into the session, 08:10 UTC, the time that appears in the version and
        /// policy reports.
        /// </summary>
        private static readonly DateTime T0 = OpenUtc.AddMinutes(10);

        /// <summary>
        /// Every test shares this one-session database; the data folder path is returned next to
        /// the options built from it.
        /// </summary>
        private static (string db, string data, AnalyzerTask.AnalyzerTaskExecutionOptions options) Setup(TempFolder folder)
        {
            string db = folder.File("collector.db");
            using (var builder = new CollectorDbBuilder(db))
            {
                builder.AddSession(1, OpenUtc, OpenUtc.AddHours(2));
            }
            string data = Path.Combine(folder.Path, "data");
            return (db, data, TaskRunner.Options(db, data, Guid));
        }

        /// <summary>
        /// Analyze receives both the options and a task that already carries the same options.
        /// </summary>
        private static void Analyze(SOLLETIXEvents events, AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {
            var task = new ObviRixTask(null) { ExecutionOption = options };
            events.Analyze(options, task);
        }

        [Fact]
        public void Analyze_AfterVersionPolicyDataAndEventEvents_WritesTheSixReports()
        {
            using (var folder = new TempFolder())
            {
                var (db, data, options) = Setup(folder);
                var events = new SOLLETIXEvents();
                int bad = 0;
                events.ProcessSOLLETIXEvent(options, new[] { "SOLLETIX", "9.1.2" }, T0, 1, ref bad);
                events.ProcessSOLLETIXEvent(options, new[] { "Balanced" }, T0, 2, ref bad);
                events.ProcessSOLLETIXEvent(options, new[] { "CPU", "Temperature", "55", "int" }, T0.AddMinutes(1), 4, ref bad);
                events.ProcessSOLLETIXEvent(options, new[] { "EVENT", "CPU", "Overheat", "70", "int" }, T0.AddMinutes(4), 5, ref bad);
                events.ProcessSOLLETIXEvent(options, new[] { "EVENTDATA", "CPU", "Overheat", "71", "int" }, T0.AddMinutes(4), 5, ref bad);
                events.ProcessSOLLETIXEvent(options, new[] { "CPU", "Temperature", "70", "int" }, T0.AddMinutes(5), 4, ref bad);
                events.ProcessSOLLETIXEvent(options, new[] { "ERROR", "GPU", "Read", "0", "int" }, T0.AddMinutes(6), 5, ref bad);
                events.ProcessSOLLETIXEvent(options, new[] { "ERROR", "GPU", "Read", "0", "int" }, T0.AddMinutes(7), 5, ref bad);
                events.ProcessSOLLETIXEvent(options, new[] { "CPU", "Temperature", "60", "int" }, T0.AddMinutes(20), 4, ref bad);
                // None of these nine payloads is rejected.
                Assert.Equal(0, bad);

                Analyze(events, options);

                string[] interval = { Guid, "2024-03-04 08:00:00", "2024-03-04 10:00:00", "2024-03-04 10:00:00", "2024-03-04 12:00:00" };
                // Checks that every line starts with the five interval fields, then returns the
                // lines with those fields removed.
                Func<string, string[][]> report = prefix =>
                {
                    string[][] lines = TaskRunner.ReadReport(data, prefix);
                    Assert.All(lines, line => Assert.Equal(interval, line.Take(5)));
                    return lines.Select(line => line.Skip(5).ToArray()).ToArray();
                };
                Assert.Equal(new[] { new[] { "0" } }, report(SOLLETIXEvents.SolletixEventsFilePrefix_EventInfo));
                Assert.Equal(new[] { new[] { "2024-03-04 08:10:00.000000", "SOLLETIX", "9.1.2" } }, report(SOLLETIXEvents.SolletixEventsFilePrefix_Version));
                Assert.Equal(new[] { new[] { "2024-03-04 08:10:00", "Balanced" } }, report(SOLLETIXEvents.SolletixEventsFilePrefix_Policy));
                // The two identical GPU Read errors at 08:16 and 08:17 collapse into one line with
                // count 2.
                Assert.Equal(new[] { new[] { "GPU", "Read", "int", "2" } }, report(SOLLETIXEvents.SolletixEventsFilePrefix_Error));
                // Field 1 of each events line is the payload's first field, so the EVENT and its
                // EVENTDATA appear in that order.
                Assert.Equal(new[] { "EVENT", "EVENTDATA" }, report(SOLLETIXEvents.SolletixEventsFilePrefix_Events).Select(l => l[1]));
                // Only the data within three minutes of the EVENT (at 08:14) are kept.
                Assert.Equal(new[] { new[] { "2024-03-04 08:15:00.000000", "CPU", "Temperature", "70", "int" } }, report(SOLLETIXEvents.SolletixEventsFilePrefix_Data));
            }
        }

        [Fact]
        public void ProcessSOLLETIXEvent_AnEventWithoutItsDataOrAPayload_CountsAsBad()
        {
            using (var folder = new TempFolder())
            {
                var (db, data, options) = Setup(folder);
                var events = new SOLLETIXEvents();
                int bad = 0;
                // A data record, then an EVENT with no EVENTDATA after it, then another data
                // record: only the unmatched EVENT is counted, which raises bad to 1.
                events.ProcessSOLLETIXEvent(options, new[] { "CPU", "Temperature", "55", "int" }, T0, 4, ref bad);
                events.ProcessSOLLETIXEvent(options, new[] { "EVENT", "CPU", "Overheat", "70", "int" }, T0.AddMinutes(1), 5, ref bad);
                events.ProcessSOLLETIXEvent(options, new[] { "CPU", "Temperature", "70", "int" }, T0.AddMinutes(2), 4, ref bad);
                Assert.Equal(1, bad);
                // A null payload and a payload whose second field is empty are each refused with
                // -1, and each adds one to bad, bringing it to 3.
                Assert.Equal(-1, events.ProcessSOLLETIXEvent(options, null, T0, 4, ref bad));
                Assert.Equal(-1, events.ProcessSOLLETIXEvent(options, new[] { "CPU", "" }, T0, 4, ref bad));
                Assert.Equal(3, bad);

                Analyze(events, options);

                // The EVENT without its EVENTDATA was dropped: no event, hence no data around it.
                Assert.Empty(Directory.GetFiles(data, SOLLETIXEvents.SolletixEventsFilePrefix_Events + "_*.V8"));
                Assert.Empty(Directory.GetFiles(data, SOLLETIXEvents.SolletixEventsFilePrefix_Data + "_*.V8"));
            }
        }

        [Fact]
        public void Execute_AnEtlFileThatCannotBeRead_IsLoggedNotThrown()
        {
            using (var folder = new TempFolder())
            {
                var (db, data, options) = Setup(folder);
                // A 256-byte file of zeros gets a session trace name, so the task finds it but
                // cannot read it.
                File.WriteAllBytes(Path.Combine(data, "SOLLETIXSession1.etl"), new byte[256]);

                TaskRunner.Execute(new ObviRixTask(null), options);

                // The log holds the error code name, the 0x01 field separator and the message, and
                // no V8 report is written.
                Assert.Contains("UnhandledException\x01" + "Exception while running ObviRixTask", TaskRunner.ReadLog(data));
                Assert.Empty(Directory.GetFiles(data, "*.V8"));
            }
        }
    }
}
