/*
 * Builds device status, power and 2-in-1 mode rows, runs DevUseAnalyzerTask, and checks its two
 * reports: one line per known device with its time in use, and one line per mode change.
 */
using System;
using System.Linq;
using AnalyzerTestSupport;
using Xunit;

namespace DevUseAnalyzer.Tests
{
    public class DevUseAnalyzerTaskTests
    {
        private const string Guid = "6f1c2d3e-1111-2222-3333-444455556666";
        /// <summary>
        /// These device class ids are copied unchanged into the report lines.
        /// </summary>
        private const string Mouse = "{378de44c-56ef-11d1-bc8c-00a0c91405dd}";
        private const string Keyboard = "{884b96c3-56ef-11d1-bc8c-00a0c91405dd}";

        [Fact]
        public void Execute_ReportsDeviceUseUntilRemovalOrPowerDownAndThe2In1Modes()
        {
            using (var folder = new TempFolder())
            {
                var openUtc = new DateTime(2024, 3, 4, 8, 0, 0);
                DateTime local = openUtc + CollectorDbBuilder.DefaultLocalOffset;
                using (var builder = new CollectorDbBuilder(folder.File("idc.db")))
                {
                    // The mouse is added at 10:10 local and ended by its status-2 row at 10:40, so
                    // it is reported at 10:40 with 1800 s and status 1. The keyboard is added at
                    // 10:20 with status 4 and never removed, so its use ends at the 11:00
                    // power-down, giving 2400 s.
                    builder.AddSession(1, openUtc, openUtc.AddHours(2))
                        .AddDeviceStatus(1, local.AddMinutes(10), 1, Mouse, @"HID\VID_046D&PID_C077", "USB Mouse", 1)
                        .AddDeviceStatus(1, local.AddMinutes(20), 2, Keyboard, @"HID\VID_046D&PID_C31C", "USB Keyboard", 4)
                        .AddDeviceStatus(1, local.AddMinutes(40), 1, Mouse, @"HID\VID_046D&PID_C077", "USB Mouse", 2)
                        .AddPowerState(1, local.AddMinutes(60), up: false)
                        .Add2In1State(1, local.AddMinutes(5), 2).Add2In1State(1, local.AddMinutes(30), 3);
                }

                TaskRunner.Execute(new DevUseAnalyzerTask(null), TaskRunner.Options(folder.File("idc.db"), folder.Path, Guid));

                string[] interval = { Guid, "2024-03-04 08:00:00", "2024-03-04 10:00:00", "2024-03-04 10:00:00", "2024-03-04 12:00:00" };
                string[][] devices = TaskRunner.ReadReport(folder.Path, DevUseAnalyzerTask.V8DEVUSE4KNOWN);
                Assert.All(devices, line => Assert.Equal(interval, line.Take(5)));
                Assert.Equal(new[]
                {
                    "2024-03-04 10:40:00|" + Mouse + @"|HID\VID_046D&PID_C077|USB Mouse|1800|1",
                    "2024-03-04 11:00:00|" + Keyboard + @"|HID\VID_046D&PID_C31C|USB Keyboard|2400|4"
                }, devices.Select(l => string.Join("|", l.Skip(5))));

                string[][] modes = TaskRunner.ReadReport(folder.Path, DevUseAnalyzerTask.V8DEVUSE2IN1);
                // Mode 2 at 10:05 is reported as T and mode 3 at 10:30 as NT, each at its own
                // local time.
                Assert.Equal(new[] { "2024-03-04 10:05:00|T", "2024-03-04 10:30:00|NT" }, modes.Select(l => string.Join("|", l.Skip(5))));
            }
        }
    }
}
