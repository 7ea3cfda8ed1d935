/*
 * Runs the heartbeat analyzer task on small collector databases and checks its per-day reports.
 * Each sample counts as five seconds. Run builds the database, disposes the builder so the task
 * finds a finished file, executes the task and returns the report with the given prefix.
 */
using System;
using System.Globalization;
using System.Linq;
using AnalyzerTestSupport;
using Xunit;

namespace HeartBeatAnalyzer.Tests
{
    public class HeartBeatAnalyzerTaskTests
    {
        private const string Guid = "6f1c2d3e-1111-2222-3333-444455556666";

        private static string[][] Run(TempFolder folder, Action<CollectorDbBuilder> build, string prefix)
        {
            using (var builder = new CollectorDbBuilder(folder.File("idc.db")))
            {
                build(builder);
            }
            TaskRunner.Execute(new HeartBeatAnalyzerTask(null), TaskRunner.Options(folder.File("idc.db"), folder.Path, Guid));
            return TaskRunner.ReadReport(folder.Path, prefix);
        }

        [Fact]
        public void Execute_CountsFiveSecondsPerSampleOfTheDay()
        {
            using (var folder = new TempFolder())
            {
                var openUtc = new DateTime(2024, 3, 4, 8, 0, 0);
                DateTime local = openUtc + CollectorDbBuilder.DefaultLocalOffset;
                // Two normal heartbeats and one service heartbeat. Each report counts only its own
                // kind.
                string[] line = Run(folder, b => b.AddSession(1, openUtc, openUtc.AddHours(2))
                    .AddHeartBeat(1, local.AddSeconds(5)).AddHeartBeat(1, local.AddSeconds(10))
                    .AddHeartBeat(1, local.AddSeconds(5), service: true), "V8HEART_BEAT_TASK").Single();

                Assert.Equal(new[] { Guid, "2024-03-04 08:00:00", "2024-03-04 10:00:00", "2024-03-04 10:00:00", "2024-03-04 12:00:00" }, line.Take(5));
                // Columns after the header: start of the local day, session seconds within that
                // day (two hours is 7200), and heartbeat seconds (2 samples × 5 = 10).
                Assert.Equal(new[] { "2024-03-04 00:00:00", "7200", "10" }, line.Skip(5).Take(3));
                // The last column is the percentage of the day's session time, 10 / 7200 × 100 ≈
                // 0.1389, compared to nine decimals.
                Assert.Equal(10.0 / 7200 * 100, double.Parse(line[8], CultureInfo.InvariantCulture), 9);
                // The single service heartbeat gives 5 seconds in its own report.
                Assert.Equal("5", TaskRunner.ReadReport(folder.Path, "V8HEART_BEAT_SERVICE").Single()[7]);
            }
        }

        [Fact]
        public void Execute_SplitsAnIntervalOfSeveralDaysAtMidnight()
        {
            using (var folder = new TempFolder())
            {
                // Local 2024-03-04 22:00 to 2024-03-06 02:00.
                var openUtc = new DateTime(2024, 3, 4, 20, 0, 0);
                DateTime local = openUtc + CollectorDbBuilder.DefaultLocalOffset;
                // A 28-hour session. There is one beat at 22:30 on the first day and two beats at
                // 12:00 and 12:00:05 on the second day (local open + 14 h).
                string[][] lines = Run(folder, b => b.AddSession(1, openUtc, openUtc.AddHours(28))
                    .AddHeartBeat(1, local.AddMinutes(30))
                    .AddHeartBeat(1, local.AddHours(14)).AddHeartBeat(1, local.AddHours(14).AddSeconds(5)), "V8HEART_BEAT_TASK");

                // First day: 22:00 to midnight is 7200 s with one beat. Second day: a full 86400 s
                // with two beats. Third day: midnight to 02:00 is 7200 s with none. The lines are
                // sorted because report order is not asserted.
                Assert.Equal(new[] { "2024-03-04 00:00:00|7200|5", "2024-03-05 00:00:00|86400|10", "2024-03-06 00:00:00|7200|0" },
                    lines.Select(l => string.Join("|", l.Skip(5).Take(3))).OrderBy(s => s));
            }
        }
    }
}
