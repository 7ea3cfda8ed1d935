/*
 * Runs the Wi-Fi analyzer task against collector databases built in a temporary folder and reads
 * back its report files. Build makes one two-hour session with a card name, a connected state, an
 * access point, an authentication error and a second state. The caller picks that second state.
 * The tests check the report columns that follow the five-column interval header, how errors are
 * matched to access points, and what happens with a state value the task rejects.
 */
using System;
using System.IO;
using System.Linq;
using AnalyzerTestSupport;
using Xunit;

namespace WifiAnalyzer.Tests
{
    public class WifiAnalyzerTaskTests
    {
        private const string Guid = "6f1c2d3e-1111-2222-3333-444455556666";
        private static readonly DateTime OpenUtc = new DateTime(2024, 3, 4, 8, 0, 0);
        private static readonly DateTime OpenLocal = OpenUtc + CollectorDbBuilder.DefaultLocalOffset;
        /// <summary>
        /// Report header: the guid, the session's UTC open and close, then its local open and
        /// close. The strings show a two-hour local offset.
        /// </summary>
        private static readonly string[] Interval = { Guid, "2024-03-04 08:00:00", "2024-03-04 10:00:00", "2024-03-04 10:00:00", "2024-03-04 12:00:00" };

        /// <summary>
        /// Events use local times: card name, CONNECTED and the access point at +10 minutes, the
        /// error at +20 minutes, and the caller's state at +40 minutes.
        /// </summary>
        private static void Build(string db, string secondState)
        {
            using (var builder = new CollectorDbBuilder(db))
            {
                builder.AddSession(1, OpenUtc, OpenUtc.AddHours(2))
                    .AddWifiInterfaceName(1, OpenLocal.AddMinutes(10), "Wireless AX201")
                    .AddWifiState(1, OpenLocal.AddMinutes(10), "CONNECTED")
                    .AddWifiAccessPoint(1, OpenLocal.AddMinutes(10), "aa:bb:cc:dd:ee:ff", 1, 866000, 4, 7, 80)
                    .AddWifiError(1, OpenLocal.AddMinutes(20), "AUTH_TIMEOUT")
                    .AddWifiState(1, OpenLocal.AddMinutes(40), secondState);
            }
        }

        [Fact]
        public void Execute_ReportsCardStatesErrorsAndAccessPoints()
        {
            using (var folder = new TempFolder())
            {
                Build(folder.File("idc.db"), "DISCONNECTED");

                TaskRunner.Execute(new WifiAnalyzerTask(null), TaskRunner.Options(folder.File("idc.db"), folder.Path, Guid));

                string[][] states = TaskRunner.ReadReport(folder.Path, "V8_2_WIFISTATE");
                Assert.All(states, line => Assert.Equal(Interval, line.Take(5)));
                // The first state starts at local 10:10 and lasts until the next state at 10:40:
                // 30 minutes, or 1,800,000 ms.
                Assert.Equal(new[] { "2024-03-04 10:10:00.000", "CONNECTED", "1800000" }, states[0].Skip(5));
                Assert.Equal("DISCONNECTED", states[1][6]);
                // The last state lasts until the session's local close (80 minutes).
                Assert.InRange(long.Parse(states[1][7]), 4799999, 4800000);

                Assert.Equal("Wireless AX201", TaskRunner.ReadReport(folder.Path, "V8WIFICARD").Single()[6]);
                // The access point's address is cut to its last three octets in the error report.
                // The final column is the count for that error.
                Assert.Equal(new[] { "2024-03-04 10:20:00", "AUTH_TIMEOUT", "dd:ee:ff", "1" },
                    TaskRunner.ReadReport(folder.Path, "V8WIFIERROR").Single().Skip(5));
                // Here the address keeps its first three octets plus "@1". The numeric security
                // arguments 4 and 7 come out as the names CCMP and RSNA_PSK.
                Assert.Equal(new[] { "2024-03-04 10:10:00.000", "CONNECTED", "aa:bb:cc@1", "1", "866000", "CCMP", "RSNA_PSK", "80" },
                    TaskRunner.ReadReport(folder.Path, "V8WIFIAP").Single().Skip(5));
            }
        }

        [Fact]
        public void Execute_CountsEachErrorOnceAgainstTheAccessPointConnectedAtItsTime()
        {
            using (var folder = new TempFolder())
            {
                using (var builder = new CollectorDbBuilder(folder.File("idc.db")))
                {
                    // A second access point appears at +30 minutes, so the errors at +20 and +35
                    // minutes fall under different access points.
                    builder.AddSession(1, OpenUtc, OpenUtc.AddHours(2))
                        .AddWifiAccessPoint(1, OpenLocal.AddMinutes(10), "aa:bb:cc:dd:ee:ff", 1, 866000, 4, 7, 80)
                        .AddWifiError(1, OpenLocal.AddMinutes(20), "AUTH_TIMEOUT")
                        .AddWifiAccessPoint(1, OpenLocal.AddMinutes(30), "11:22:33:44:55:66", 1, 866000, 4, 7, 80)
                        .AddWifiError(1, OpenLocal.AddMinutes(35), "AUTH_TIMEOUT");
                }

                TaskRunner.Execute(new WifiAnalyzerTask(null), TaskRunner.Options(folder.File("idc.db"), folder.Path, Guid));

                // The +20 error is charged to the first access point (dd:ee:ff) and the +35 error
                // to the second (44:55:66). Each gets a count of 1, with no double counting.
                Assert.Equal(new[] { "AUTH_TIMEOUT|dd:ee:ff|1", "AUTH_TIMEOUT|44:55:66|1" },
                    TaskRunner.ReadReport(folder.Path, "V8WIFIERROR").Select(line => string.Join("|", line.Skip(6))));
            }
        }

        [Fact]
        public void Execute_AnUnknownStateValueSuppressesStateAndAccessPointReports()
        {
            using (var folder = new TempFolder())
            {
                // SCANNING is not accepted as a state. The state and access point reports are not
                // written at all, but the card report still is.
                Build(folder.File("idc.db"), "SCANNING");

                TaskRunner.Execute(new WifiAnalyzerTask(null), TaskRunner.Options(folder.File("idc.db"), folder.Path, Guid));

                Assert.Empty(Directory.GetFiles(folder.Path, "V8_2_WIFISTATE_*"));
                Assert.Empty(Directory.GetFiles(folder.Path, "V8WIFIAP_*"));
                Assert.Contains("Wifi state contains invalid data", TaskRunner.ReadLog(folder.Path));
                Assert.Single(TaskRunner.ReadReport(folder.Path, "V8WIFICARD"));
            }
        }
    }
}
