/*
 * Runs the RensaVo task over a collector database with one two-hour session and two foreground
 * windows, and checks the desktop ratio and the duration on each report line.
 */
using System;
using AnalyzerTestSupport;
using Xunit;

namespace PelmeTec.Tests
{
    public class RensaVoTests
    {
        private const string Guid = "6f1c2d3e-1111-2222-3333-444455556666";

        // a.exe from 10:10 (a 5x10 window on a desktop of 100 pixels, the user idle 10:12-10:13),
        // b.exe from 10:20 until the session closes at 12:00 (a 5x10 window, no desktop size).
        private static string BuildDatabase(TempFolder folder)
        {
            var openUtc = new DateTime(2024, 3, 4, 8, 0, 0);
            // With the builder's default offset, the 08:00 UTC open is 10:00 local, so a.exe
            // starts at 10:10 and the session closes at 12:00.
            DateTime local = openUtc + CollectorDbBuilder.DefaultLocalOffset;
            using (var builder = new CollectorDbBuilder(folder.File("collector.db")))
            {
                builder.AddSession(1, openUtc, openUtc.AddHours(2))
                    .AddForegroundWindow(1, local.AddMinutes(10), "a.exe", 11, windowWidth: 5, windowHeight: 10, desktopPixels: 100)
                    .AddUserIdle(1, local.AddMinutes(12), TimeSpan.FromMinutes(1))
                    .AddForegroundWindow(1, local.AddMinutes(20), "b.exe", 12, windowWidth: 5, windowHeight: 10, desktopPixels: 0);
            }
            return folder.File("collector.db");
        }

        // Each line: the row header (5 fields), measurement_time, duration_millisecs, process_name, DesktopRatio.
        private static string[][] Run(TempFolder folder)
        {
            string data = folder.File("data");
            TaskRunner.Execute(new RensaVo(null), TaskRunner.Options(BuildDatabase(folder), data, Guid));
            return TaskRunner.ReadReport(data, RensaVo.FilePrefix);
        }

        [Fact]
        public void DesktopRatioIsWindowOverDesktopOrMinusOneForAZeroDesktop()
        {
            using (var folder = new TempFolder())
            {
                string[][] lines = Run(folder);

                // For a.exe, 5 × 10 = 50 window pixels over 100 desktop pixels gives 0.5; b.exe's
                // zero desktop gives -1 instead of a division.
                Assert.Equal(new[] { "a.exe", "0.5" }, lines[0][7..]);
                Assert.Equal(new[] { "b.exe", "-1" }, lines[1][7..]);
            }
        }

        [Fact]
        public void IdleTimeInsideASampleShortensItsDuration()
        {
            using (var folder = new TempFolder())
            {
                // Fields 5 and 6 are measurement_time and duration_millisecs. a.exe runs from
                // 10:10 to 10:20, which is 600000 ms less 60000 ms of idle time, and b.exe runs
                // 100 minutes, which is 6000000 ms.
                string[][] lines = Run(folder);

                Assert.Equal(new[] { "2024-03-04 10:10:00.000", "540000" }, lines[0][5..7]);   // 10 min less 1 min idle
                Assert.Equal(new[] { "2024-03-04 10:20:00.000", "6000000" }, lines[1][5..7]);  // until 12:00
            }
        }
    }
}
