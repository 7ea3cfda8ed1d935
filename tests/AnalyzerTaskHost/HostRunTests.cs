using System;
using System.IO;
using System.Linq;
using AnalyzerTestSupport;
using Xunit;

namespace AnalyzerTaskHost.Tests
{
    public class HostRunTests
    {
        private const string Guid = "6f1c2d3e-1111-2222-3333-444455556666";

        private static string BuildDatabase(TempFolder folder)
        {
            var openUtc = new DateTime(2024, 3, 4, 8, 0, 0);
            DateTime local = openUtc + CollectorDbBuilder.DefaultLocalOffset;
            string db = folder.File("collector.db");
            using (var builder = new CollectorDbBuilder(db))
            {
                builder.AddSession(1, openUtc, openUtc.AddHours(2))
                    .AddWifiInterfaceName(1, local.AddMinutes(10), "Wireless AX201")
                    .AddWifiState(1, local.AddMinutes(10), "CONNECTED")
                    .AddWifiAccessPoint(1, local.AddMinutes(10), "aa:bb:cc:dd:ee:ff", 1, 866000, 4, 7, 80)
                    .AddWifiError(1, local.AddMinutes(20), "AUTH_TIMEOUT")
                    .AddWifiState(1, local.AddMinutes(40), "DISCONNECTED")
                    .AddHeartBeat(1, local.AddSeconds(5)).AddHeartBeat(1, local.AddSeconds(5), service: true)
                    .AddProcessSample(1, local.AddMinutes(30), "1234", "notepad.exe", @"C:\Windows\notepad.exe", "10.0.1", 1709541000, 60000, 1.5, 0.5);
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

                HostRunner.Result result = HostRunner.Run("--db", db, "--data", data, "--guid", Guid);

                Assert.True(result.ExitCode == 0, result.Output + result.Error + TaskRunner.ReadLog(data));
                string[] interval = { Guid, "2024-03-04 08:00:00", "2024-03-04 10:00:00", "2024-03-04 10:00:00", "2024-03-04 12:00:00" };
                foreach (string prefix in new[] { "V8WIFICARD", "V8_2_WIFISTATE", "V8WIFIERROR", "V8WIFIAP", "V8HEART_BEAT_TASK", "V8HEART_BEAT_SERVICE", "V8_1_PLIST" })
                {
                    string[][] lines = TaskRunner.ReadReport(data, prefix);
                    Assert.NotEmpty(lines);
                    Assert.All(lines, line => Assert.Equal(interval, line.Take(5)));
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
                File.WriteAllText(policy, "{ \"SystemGuid\": \"" + Guid + "\", \"ATLConfiguration\": { \"ATLs\": [" +
                    "{ \"ClassName\": \"HeartBeatAnalyzer.HeartBeatAnalyzerTask\", \"Path\": \"${SUR_BIN}\\\\HeartBeatAnalyzer.dll\", \"BypassDigitalSignatureCheck\": true }," +
                    "{ \"ClassName\": \"HeartBeatAnalyzer.NoSuchTask\", \"Path\": \"${SUR_BIN}\\\\HeartBeatAnalyzer.dll\", \"BypassDigitalSignatureCheck\": true } ] } }");

                HostRunner.Result result = HostRunner.Run("--db", db, "--data", data, "--policy", policy);

                Assert.Equal(1, result.ExitCode);
                Assert.Contains("Registered 1 of 2", result.Output);
                Assert.Contains("HeartBeatAnalyzer.NoSuchTask", TaskRunner.ReadLog(data));
                Assert.NotEmpty(TaskRunner.ReadReport(data, "V8HEART_BEAT_TASK"));
            }
        }
    }
}
