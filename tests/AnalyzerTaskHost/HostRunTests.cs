/*
 * Runs the host executable through HostRunner against a database that holds rows for each task of
 * the default policy. It then checks the result from outside: the exit code, one status line per
 * task, and the reports and side files each task leaves in the data folder. A second test gives
 * the host its own policy with one class that does not exist and expects exit code 1, while the
 * valid task still writes its report.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AnalyzerTestSupport;
using Intel.SUR.Common;
using Xunit;

namespace AnalyzerTaskHost.Tests
{
    public class HostRunTests
    {
        private const string Guid = "6f1c2d3e-1111-2222-3333-444455556666";

        // Rows for every task of the default policy, in one session (08:00-10:00 UTC, 10:00-12:00 local).
        private static string BuildDatabase(TempFolder folder)
        {
            // The session is built on UTC times; the builder's local offset moves the row times to
            // 10:00 to 12:00.
            var openUtc = new DateTime(2024, 3, 4, 8, 0, 0);
            DateTime local = openUtc + CollectorDbBuilder.DefaultLocalOffset;
            DateTime busy = local.AddMinutes(30);
            string db = folder.File("collector.db");
            using (var builder = new CollectorDbBuilder(db))
            {
                builder.AddSession(1, openUtc, openUtc.AddHours(2)).EnsureInputNameColumns()
                    .AddWifiInterfaceName(1, local.AddMinutes(10), "Wireless AX201")
                    .AddWifiState(1, local.AddMinutes(10), "CONNECTED")
                    .AddWifiAccessPoint(1, local.AddMinutes(10), "aa:bb:cc:dd:ee:ff", 1, 866000, 4, 7, 80)
                    .AddWifiError(1, local.AddMinutes(20), "AUTH_TIMEOUT")
                    .AddWifiState(1, local.AddMinutes(40), "DISCONNECTED")
                    .AddHeartBeat(1, local.AddSeconds(5)).AddHeartBeat(1, local.AddSeconds(5), service: true)
                    .AddProcessSample(1, local.AddMinutes(30), "1234", "notepad.exe", @"C:\Windows\notepad.exe", "10.0.1", 1709541000, 60000, 1.5, 0.5)
                    .AddPhat(1, local.AddMinutes(1), 1709546460, 1709546400, "11bb", "phat_new.bin")
                    .AddCrashlogOutput(1, local.AddMinutes(5), 0, "done\n")
                    .AddCsme(1, local.AddMinutes(2), new long[] { 1, 2, 3, 4, 5, 6 }, 3, "16.1.25.2124")
                    .Add2In1State(1, local.AddMinutes(5), 1)
                    .AddBatteryInfo(1, local.AddMinutes(5), "LION", 50000, 45000, 1)
                    .AddBatteryState(1, local.AddMinutes(10), ac: false, percentLeft: 80, secondsLeft: 7200)
                    // a.exe in front from 10:10; a busy cursor for 9 s until editor.exe comes up at 10:30:09.
                    .AddForegroundWindow(1, local.AddMinutes(10), "a.exe", 11)
                    .AddCursorState(1, busy, IconStates.Busy)
                    .AddForegroundWindow(1, busy.AddSeconds(9), "editor.exe", 4321)
                    .AddCursorState(1, busy.AddSeconds(10), IconStates.Normal);
            }
            return db;
        }

        [Fact]
        public void Host_RunsTheDefaultPolicyTasksAndWritesTheirReports()
        {
            using (var folder = new TempFolder())
            {
                string db = BuildDatabase(folder);
                string data = Path.Combine(folder.Path, "data");
                Directory.CreateDirectory(folder.File("logs"));   // read by the policy's text-extract sample
                // The INFO line should be dropped and the FATAL line kept, with the user name in
                // the home folder path replaced.
                File.WriteAllText(Path.Combine(folder.File("logs"), "app.log"), "INFO ok\nFATAL crash in /home/alice/app\n");
                // The host process inherits XDG_DATA_HOME: 005's dsa-snapshot.xml lands in this test's folder, not the user's.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder.Path);

                // The database, data folder and guid go on the command line; no policy is given.
                HostRunner.Result result = HostRunner.RunIn(folder.Path, "--db", db, "--data", data, "--guid", Guid);

                // The failure message joins standard output, standard error and the task log.
                Assert.True(result.ExitCode == 0, result.Output + result.Error + TaskRunner.ReadLog(data));
                // Status lines are those that exactly match "name: word", such as "ObviRixTask:
                // RanToCompletion"; all other output lines are ignored.
                string[] statuses = result.Output.Split('\n').Select(l => l.TrimEnd()).Where(l => Regex.IsMatch(l, @"^\S+: \w+$")).ToArray();
                // The registration summary must show every task as registered, with both counts
                // equal to the number of status lines.
                Assert.Contains($"Registered {statuses.Length} of {statuses.Length} ", result.Output);
                Assert.All(statuses, s => Assert.EndsWith(": RanToCompletion", s));
                Assert.Contains("ObviRixTask: RanToCompletion", statuses);
                Assert.Contains("CapiEtlAnalyzerTask: RanToCompletion", statuses);
                // The snapshot is looked for under the folder set as XDG_DATA_HOME above.
                Assert.True(File.Exists(Path.Combine(folder.Path, "Intel\\SUR\\IDSA", "dsa-snapshot.xml")));

                string[] interval = { Guid, "2024-03-04 08:00:00", "2024-03-04 10:00:00", "2024-03-04 10:00:00", "2024-03-04 12:00:00" };
                // Each of these reports must have lines, and every line must start with the guid
                // and the UTC and local interval bounds.
                foreach (string prefix in new[] { "V8WIFICARD", "V8_2_WIFISTATE", "V8WIFIERROR", "V8WIFIAP", "V8HEART_BEAT_TASK", "V8HEART_BEAT_SERVICE", "V8_1_PLIST" })
                {
                    string[][] lines = TaskRunner.ReadReport(data, prefix);
                    Assert.NotEmpty(lines);
                    Assert.All(lines, line => Assert.Equal(interval, line.Take(5)));
                }
                // Each of the following reports has exactly one line; the index picks the field
                // that carries a value set in the database rows above.
                Assert.Equal("phat_new.bin", TaskRunner.ReadReport(data, "V8_1_PHAT").Single()[8]);
                Assert.Equal("done|", TaskRunner.ReadReport(data, "V8_1_CRASHLOG").Single()[7]);
                Assert.Equal("16.1.25.2124", TaskRunner.ReadReport(data, "V8_2_CSMEAnalyzerTask_").Single()[13]);
                Assert.Equal("U", TaskRunner.ReadReport(data, "V8DEVUSE2IN1").Single()[6]);
                Assert.Equal("LION", TaskRunner.ReadReport(data, "V8BATTINFO").Single()[7]);
                Assert.Equal("POWERON", TaskRunner.ReadReport(data, "V8BATTEVENTS").Single()[6]);
                // Both foreground windows appear in row order.
                Assert.Equal(new[] { "a.exe", "editor.exe" }, TaskRunner.ReadReport(data, "V8_3_Frgnd").Select(l => l[7]));
                // The file's first line is skipped and exactly one more line must remain: the
                // FATAL line with the user segment of the home folder masked.
                Assert.Equal("FATAL crash in /home/<user>/app", File.ReadAllLines(Directory.GetFiles(data, "TEXT_EXTRACT_SAMPLE_*.V8").Single()).Skip(1).Single());
                using (var boundness = new DBQueryEngine())
                {
                    // The boundness table lives in its own database file in the data folder and
                    // holds the one 9-second busy event for editor.exe.
                    Assert.True(boundness.InitDBConnection(Path.Combine(data, "boundnessEvents.atldb"), null));
                    Assert.Equal("editor.exe", boundness.RetrieveTableData("select value_level1 from BOUNDNESSEVENTS").Rows.Cast<DataRow>().Single()[0]);
                }
            }
        }

        [Fact]
        public void Host_ExitsNonZeroWhenAPolicyTaskCannotBeRegistered()
        {
            using (var folder = new TempFolder())
            {
                string db = BuildDatabase(folder);
                string data = Path.Combine(folder.Path, "data");
                string policy = folder.File("policy.json");
                // The policy names the same assembly twice, once with a real task class and once
                // with a class it does not contain; each doubled backslash pair in the C# string
                // becomes one escaped backslash in the JSON.
                File.WriteAllText(policy, "{ \"SystemGuid\": \"" + Guid + "\", \"ATLConfiguration\": { \"ATLs\": [" +
                    "{ \"ClassName\": \"HeartBeatAnalyzer.HeartBeatAnalyzerTask\", \"Path\": \"${SUR_BIN}\\\\HeartBeatAnalyzer.dll\", \"BypassDigitalSignatureCheck\": true }," +
                    "{ \"ClassName\": \"HeartBeatAnalyzer.NoSuchTask\", \"Path\": \"${SUR_BIN}\\\\HeartBeatAnalyzer.dll\", \"BypassDigitalSignatureCheck\": true } ] } }");

                HostRunner.Result result = HostRunner.Run("--db", db, "--data", data, "--policy", policy);

                // One failed registration makes the host exit with 1, yet the registered
                // heart-beat task still runs and writes its report, and the missing class name
                // appears in the log.
                Assert.Equal(1, result.ExitCode);
                Assert.Contains("Registered 1 of 2", result.Output);
                Assert.Contains("HeartBeatAnalyzer.NoSuchTask", TaskRunner.ReadLog(data));
                Assert.NotEmpty(TaskRunner.ReadReport(data, "V8HEART_BEAT_TASK"));
            }
        }
    }
}
