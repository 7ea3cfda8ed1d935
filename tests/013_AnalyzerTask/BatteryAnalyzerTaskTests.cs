/*
 * Tests the static and dynamic battery analyzer tasks on collector databases built by
 * CollectorDbBuilder in a temp folder. Each test writes one two-hour session from OpenUtc plus
 * battery rows, and lets the builder's using block end before the task runs. It then runs the task
 * through TaskRunner with the database path, a data folder and the GUID, and reads the report
 * lines for a prefix as string arrays. Static tests read V8BATTINFO; dynamic ones read
 * V8BATTEVENTS or the run log.
 */
using System;
using System.IO;
using System.Linq;
using AnalyzerTask;
using AnalyzerTestSupport;
using Xunit;

namespace BatteryAnalyzerTask.Tests
{
    public class BatteryAnalyzerTaskTests
    {
        private const string Guid = "6f1c2d3e-1111-2222-3333-444455556666";
        private static readonly DateTime OpenUtc = new DateTime(2024, 3, 4, 8, 0, 0);
        /// <summary>
        /// Rows are stamped in local time. The expected lines, with the open at 08:00 and 10:00 and
        /// the close at 12:00, show this offset as two hours.
        /// </summary>
        private static readonly DateTime Local = OpenUtc + CollectorDbBuilder.DefaultLocalOffset;

        private static CollectorDbBuilder Session(TempFolder folder)
        {
            return new CollectorDbBuilder(folder.File("collector.db")).AddSession(1, OpenUtc, OpenUtc.AddHours(2));
        }

        // On DC from 10:10, asleep 10:20-10:30, on AC from 10:40 until the session closes at 12:00 (local).
        private static CollectorDbBuilder AddPowerEvents(CollectorDbBuilder builder)
        {
            return builder.AddBatteryState(1, Local.AddMinutes(10), ac: false, percentLeft: 80, secondsLeft: 7200)
                .AddSleep(1, Local.AddMinutes(20))
                .AddWakeUp(1, Local.AddMinutes(30))
                .AddBatteryState(1, Local.AddMinutes(40), ac: true, percentLeft: 85, secondsLeft: 0xFFFFFFFF);
        }

        [Fact]
        public void Static_OneBatteryGivesOneInfoLine()
        {
            using (var folder = new TempFolder())
            {
                using (var builder = Session(folder))
                {
                    builder.AddBatteryInfo(1, Local.AddMinutes(5), "LION", 50000, 45000, 1);
                }
                var options = TaskRunner.Options(folder.File("collector.db"), folder.File("data"), Guid);

                TaskRunner.Execute(new StaticBatteryAnalyzerTask(null), options);

                string[] line = Assert.Single(TaskRunner.ReadReport(folder.File("data"), "V8BATTINFO"));
                // The fields run as follows: the GUID, four session times, the info row's local
                // time 10:05, a 0, and then the four values passed to AddBatteryInfo.
                Assert.Equal(new[] { Guid, "2024-03-04 08:00:00", "2024-03-04 10:00:00", "2024-03-04 10:00:00", "2024-03-04 12:00:00",
                                     "2024-03-04 10:05:00", "0", "LION", "50000", "45000", "1" }, line);
            }
        }

        [Fact]
        public void Static_ChemistryIsKeptBesideOtherBatteryStrings()
        {
            using (var folder = new TempFolder())
            {
                using (var builder = Session(folder))
                {
                    builder.AddBatteryInfo(1, Local.AddMinutes(5), "LION", 50000, 45000, 1)
                        .AddString(1, CollectorDbBuilder.BatteryLibrary, "ACPI-BATTERY:::MANUFACTURER::", Local.AddMinutes(5), "Maker", "0");
                }
                var options = TaskRunner.Options(folder.File("collector.db"), folder.File("data"), Guid);

                TaskRunner.Execute(new StaticBatteryAnalyzerTask(null), options);

                // Index 7 is the chemistry field, as in the line above; the added manufacturer
                // string does not replace it.
                Assert.Equal("LION", Assert.Single(TaskRunner.ReadReport(folder.File("data"), "V8BATTINFO"))[7]);
            }
        }

        [Fact]
        public void Dynamic_PowerEventsInOrderWithDurations()
        {
            using (var folder = new TempFolder())
            {
                using (var builder = Session(folder))
                {
                    AddPowerEvents(builder);
                }
                var options = TaskRunner.Options(folder.File("collector.db"), folder.File("data"), Guid);

                TaskRunner.Execute(new DynamicBatteryAnalyzerTask(null), options);

                // Skip(5) drops the GUID and the four session times. Each duration runs to the
                // next event: 10:10 to 10:20 is 600 s, as are the next two gaps, and the last runs
                // to the 12:00 close, which is 4800 s. Minutes left is 7200 s over 60, giving 120,
                // and it carries through sleep and wake. The AC row shows -1 with percent 85. The
                // wake-up has source UN and keeps the last state's values.
                string[][] lines = TaskRunner.ReadReport(folder.File("data"), "V8BATTEVENTS");
                // time, power state, source, duration (s), minutes left, percent left
                Assert.Equal(new[]
                {
                    "2024-03-04 10:10:00|POWERON|DC|600|120|80",
                    "2024-03-04 10:20:00|POWEROFF|DC|600|120|80",
                    "2024-03-04 10:30:00|POWERON|UN|600|120|80",
                    "2024-03-04 10:40:00|POWERON|AC|4800|-1|85",
                }, lines.Select(l => string.Join("|", l.Skip(5))));
                Assert.All(lines, l => Assert.Equal(Guid, l[0]));
            }
        }

        [Fact]
        public void Dynamic_NoBatteryCountersLogsNoEventsAndWritesNothing()
        {
            using (var folder = new TempFolder())
            {
                using (var builder = Session(folder))
                {
                    builder.AddBatteryInfo(1, Local.AddMinutes(5), "LION", 50000, 45000, 1);
                }
                var options = TaskRunner.Options(folder.File("collector.db"), folder.File("data"), Guid);

                TaskRunner.Execute(new DynamicBatteryAnalyzerTask(null), options);

                // With battery info but no state rows, the task logs NO_EVENTS_FOUND and creates
                // no V8BATTEVENTS file at all, not even an empty one.
                Assert.Contains("NO_EVENTS_FOUND", TaskRunner.ReadLog(folder.File("data")));
                Assert.Empty(Directory.GetFiles(folder.File("data"), "V8BATTEVENTS*"));
            }
        }
    }
}
