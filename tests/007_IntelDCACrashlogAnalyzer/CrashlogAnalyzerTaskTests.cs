/*
 * Runs the crashlog analyzer over one session with one crashlog output record and checks the
 * single report line it writes.
 */
using System;
using System.Linq;
using AnalyzerTestSupport;
using Intel.DCA.CrashlogAnalyzer;
using Intel.SUR.Common;
using Xunit;

namespace IntelDCACrashlogAnalyzer.Tests
{
    public class CrashlogAnalyzerTaskTests
    {
        private const string Guid = "6f1c2d3e-1111-2222-3333-444455556666";

        [Fact]
        public void Execute_ReportsTheIclOutputWithoutItsScriptNameAndWithItsExitCodeAndHash()
        {
            using (var folder = new TempFolder())
            {
                var openUtc = new DateTime(2024, 3, 4, 8, 0, 0);
                DateTime local = openUtc + CollectorDbBuilder.DefaultLocalOffset;
                using (var builder = new CollectorDbBuilder(folder.File("idc.db")))
                {
                    // The record is taken 5 minutes after the local open, which gives the 10:05:00
                    // measurement field.
                    builder.AddSession(1, openUtc, openUtc.AddHours(1))
                        .AddCrashlogOutput(1, local.AddMinutes(5), 3, "OEM12.INF\r\nCrashlog found\r\nrecord 1\n");
                }

                TaskRunner.Execute(new CrashlogAnalyzerTask(null), TaskRunner.Options(folder.File("idc.db"), folder.Path, Guid));

                string[] line = TaskRunner.ReadReport(folder.Path, "V8_1_CRASHLOG").Single();
                // The first output line is dropped and each CR LF or LF becomes '|', so the
                // trailing LF leaves a final '|'. The 3 is the exit code, and the last field is
                // the hash of the joined text.
                Assert.Equal(new[] { Guid, "2024-03-04 08:00:00", "2024-03-04 09:00:00", "2024-03-04 10:00:00", "2024-03-04 11:00:00",
                    "2024-03-04 10:05:00", "3", "Crashlog found|record 1|", CommonHelper.GetHash("Crashlog found|record 1|") }, line);
            }
        }
    }
}
