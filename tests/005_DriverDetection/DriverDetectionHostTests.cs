/*
 * Runs the host process twice against a collector database holding one session, with the same
 * arguments both times. The first run must exit with 0, report the task as completed and write the
 * snapshot. The second must find that snapshot and log that it skips the scan. XDG_DATA_HOME
 * points the snapshot at the test folder.
 */
using System;
using System.IO;
using AnalyzerTestSupport;
using Xunit;

namespace DriverDetection.Tests
{
    /// <summary>
    /// Sharing this collection with DriverDetectionTaskTests keeps tests that change XDG_DATA_HOME
    /// from running at the same time.
    /// </summary>
    [Collection("XDG_DATA_HOME")]
    public class DriverDetectionHostTests
    {
        [Fact]
        public void Host_WritesTheSnapshotOnItsFirstRunAndFindsItOnTheNext()
        {
            using (var folder = new TempFolder())
            {
                using (var builder = new CollectorDbBuilder(folder.File("idc.db")))
                {
                    builder.AddSession(1, new DateTime(2024, 3, 4, 8, 0, 0), new DateTime(2024, 3, 4, 9, 0, 0));
                }
                string data = Path.Combine(folder.Path, "data");
                // The host process inherits XDG_DATA_HOME, so its snapshot lands in this test's folder.
                string snapshot = DriverDetectionTaskTests.UseDataHome(folder.Path);
                string[] args = { "--db", folder.File("idc.db"), "--data", data, "--guid", "6f1c2d3e-1111-2222-3333-444455556666" };

                HostRunner.Result first = HostRunner.Run(args);
                // A failure shows the host's output, its error stream and the task log.
                Assert.True(first.ExitCode == 0, first.Output + first.Error + TaskRunner.ReadLog(data));
                Assert.Contains("DriverDetectionTask: RanToCompletion", first.Output);
                Assert.Contains("<DsaSnapshot", File.ReadAllText(snapshot));

                HostRunner.Result second = HostRunner.Run(args);
                Assert.Equal(0, second.ExitCode);
                Assert.Contains("dsa-snapshot.xml already exists. Skipping device scan.", TaskRunner.ReadLog(data));
            }
        }
    }
}
