/*
 * Builds a collector database with one two-hour session and four process samples, runs
 * ProcessAnalyzerTask, and checks that its V8_1_PLIST report holds one line per program and
 * version with summed figures.
 */
using System;
using System.Linq;
using AnalyzerTestSupport;
using Xunit;

namespace ProcessAnalyzer.Tests
{
    public class ProcessAnalyzerTaskTests
    {
        private const string Guid = "6f1c2d3e-1111-2222-3333-444455556666";

        [Fact]
        public void Execute_SumsSamplesPerProgramVersion()
        {
            using (var folder = new TempFolder())
            {
                var openUtc = new DateTime(2024, 3, 4, 8, 0, 0);
                // Samples are stored in local time; the expected interval fields show UTC 08:00 to
                // 10:00 next to local 10:00 to 12:00.
                DateTime local = openUtc + CollectorDbBuilder.DefaultLocalOffset;
                const long started = 1709541000; // 2024-03-04 08:30:00 UTC
                using (var builder = new CollectorDbBuilder(folder.File("idc.db")))
                {
                    // The three notepad.exe samples come from two process ids, 1234 twice and 5678
                    // once, so runs is 2. Run ms is 60000 + 30000 + 1000 = 91000, user CPU 1.5 +
                    // 2.0 + 1.0 = 4.5 and kernel CPU 0.5 + 0.25 + 0.25 = 1. The expected average
                    // working set of 200 equals the mean of 100, 300 and 200, and the peak of 400
                    // is the largest of 200, 400 and 300.
                    builder.AddSession(1, openUtc, openUtc.AddHours(2))
                        .AddProcessSample(1, local.AddMinutes(30), "1234", "notepad.exe", @"\??\C:\Windows\notepad.exe", "10.0.1", started, 60000, 1.5, 0.5, 100, 200)
                        .AddProcessSample(1, local.AddMinutes(35), "1234", "notepad.exe", @"\??\C:\Windows\notepad.exe", "10.0.1", started, 30000, 2.0, 0.25, 300, 400)
                        .AddProcessSample(1, local.AddMinutes(40), "5678", "notepad.exe", @"\??\C:\Windows\notepad.exe", "10.0.1", started, 1000, 1.0, 0.25, 200, 300)
                        .AddProcessSample(1, local.AddMinutes(40), "9", "system", "", "1.0", started, 5000, 0.5, 0.5);
                }

                TaskRunner.Execute(new ProcessAnalyzerTask(null), TaskRunner.Options(folder.File("idc.db"), folder.Path, Guid));

                string[][] lines = TaskRunner.ReadReport(folder.Path, "V8_1_PLIST");
                // Field 5, right after the five interval fields, holds the program name.
                string[] notepad = lines.Single(l => l[5] == "notepad.exe");
                Assert.Equal(new[] { Guid, "2024-03-04 08:00:00", "2024-03-04 10:00:00", "2024-03-04 10:00:00", "2024-03-04 12:00:00" }, notepad.Take(5));
                // name, version, first start, runs (distinct processes), run ms, user and kernel CPU seconds
                Assert.Equal(new[] { "notepad.exe", "10.0.1", "2024-03-04 08:30:00", "2", "91000", "4.5", "1" }, notepad.Skip(5).Take(7));
                // average and peak working set, then description and company: the file is not on this machine
                Assert.Equal(new[] { "200", "400", "", "" }, notepad.Skip(notepad.Length - 4));
                // a program without a file path gets NA
                Assert.Equal(new[] { "NA", "NA" }, lines.Single(l => l[5] == "system").Skip(notepad.Length - 2));
            }
        }
    }
}
