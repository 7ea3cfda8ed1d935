/*
 * Builds a collector database with two sessions, each holding one PHAT record, then runs the PHAT
 * analyzer and expects a single report line that carries only the second record's values.
 */
using System;
using System.Linq;
using AnalyzerTestSupport;
using Intel.DCA.PhatAnalyzer;
using Xunit;

namespace IntelDCAPhatAnalyzer.Tests
{
    public class PhatAnalyzerTaskTests
    {
        private const string Guid = "6f1c2d3e-1111-2222-3333-444455556666";

        [Fact]
        public void Execute_ReportsTheSessionsWithACollectionTimestamp()
        {
            using (var folder = new TempFolder())
            {
                var openUtc = new DateTime(2024, 3, 4, 8, 0, 0);
                // Local times are UTC plus the builder's default offset; the expected strings show
                // 08:00 UTC as 10:00 local.
                DateTime local = openUtc + CollectorDbBuilder.DefaultLocalOffset;
                using (var builder = new CollectorDbBuilder(folder.File("idc.db")))
                {
                    builder.AddSession(1, openUtc, openUtc.AddHours(1)).AddSession(2, openUtc.AddHours(2), openUtc.AddHours(3))
                        .AddPhat(1, local.AddMinutes(1), 0, 1709539000, "00aa", "phat_old.bin")
                        .AddPhat(2, local.AddHours(2).AddMinutes(1), 1709546460, 1709546400, "11bb", "phat_new.bin");
                }

                TaskRunner.Execute(new PhatAnalyzerTask(null), TaskRunner.Options(folder.File("idc.db"), folder.Path, Guid));

                string[] line = TaskRunner.ReadReport(folder.Path, "V8_1_PHAT").Single();
                // The row header spans from session 1's open (08:00 UTC, 10:00 local) to session
                // 2's close (11:00 UTC, 13:00 local).
                Assert.Equal(new[] { Guid, "2024-03-04 08:00:00", "2024-03-04 11:00:00", "2024-03-04 10:00:00", "2024-03-04 13:00:00",
                    "1709546460", "1709546400", "11bb", "phat_new.bin" }, line);
            }
        }
    }
}
