/*
 * Runs the CSME analyzer over one session with one CSME record taken 2 minutes after the open. It
 * expects a single report line: the row header, the measurement time with milliseconds, the six
 * long values, then the remaining values as given and three empty trailing fields.
 */
using System;
using System.Linq;
using AnalyzerTestSupport;
using Xunit;

namespace CSMEAnalyzerTask.Tests
{
    public class CSMEAnalyzerTaskTests
    {
        private const string Guid = "6f1c2d3e-1111-2222-3333-444455556666";

        [Fact]
        public void Execute_ReportsOneRowPerMeasurementTime()
        {
            using (var folder = new TempFolder())
            {
                var openUtc = new DateTime(2024, 3, 4, 8, 0, 0);
                DateTime local = openUtc + CollectorDbBuilder.DefaultLocalOffset;
                using (var builder = new CollectorDbBuilder(folder.File("idc.db")))
                {
                    builder.AddSession(1, openUtc, openUtc.AddHours(1))
                        .AddCsme(1, local.AddMinutes(2), new long[] { 2415919685, 1611137092, 32, 0, 5, 1476395008 }, 3, "16.1.25.2124", "ab12");
                }

                TaskRunner.Execute(new CSMEAnalyzerTask(null), TaskRunner.Options(folder.File("idc.db"), folder.Path, Guid));

                string[] line = TaskRunner.ReadReport(folder.Path, "V8_2_CSMEAnalyzerTask_").Single();
                Assert.Equal(new[] { Guid, "2024-03-04 08:00:00", "2024-03-04 09:00:00", "2024-03-04 10:00:00", "2024-03-04 11:00:00",
                    "2024-03-04 10:02:00.000", "2415919685", "1611137092", "32", "0", "5", "1476395008", "3", "16.1.25.2124", "ab12", "", "", "" }, line);
            }
        }
    }
}
