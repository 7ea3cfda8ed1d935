/*
 * Runs CloseEnduranceGamingProcess.dll as a child process, asserts exit code 0 and checks the log
 * it writes. The first test expects timestamped ENTER and EXIT lines and shows that a non-numeric
 * -delay value is accepted. The second expects a process named EnduranceGamingProcess without
 * matching metadata to be logged and left running; it depends on /bin/sleep and Unix file modes.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CloseEnduranceGamingProcess.Tests
{
    public class ProgramTests
    {
        private static string RunProgram(params string[] args)
        {
            string dll = Path.Combine(AppContext.BaseDirectory, "CloseEnduranceGamingProcess.dll");
            // Uses the host named by DOTNET_HOST_PATH when that is set, otherwise dotnet found on
            // PATH.
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(dll);
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            using Process process = Process.Start(info);
            // Reading stderr to its end before WaitForExit keeps the child from blocking on a full
            // pipe.
            string stderr = process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return stderr;
        }

        [Fact]
        public void LogHoldsEnterAndExitLinesAndDelayNonNumberIsIgnored()
        {
            string log = Path.GetTempFileName();
            // Deleting the new temp file leaves an unused path, so the log's first line is the
            // program's own first line.
            File.Delete(log);
            string stderr = RunProgram("-delay", "soon", "-logfile", log);

            string[] lines = File.ReadAllLines(log);
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2} : CloseEnduranceGamingProcess : ENTER$", lines[0]);
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2} : CloseEnduranceGamingProcess : EXIT$", lines[^1]);
            Assert.Contains("CloseEnduranceGamingProcess : ENTER", stderr);
            File.Delete(log);
        }

        [Fact]
        public void ProcessWithoutMatchingMetadataIsNotKilled()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string fake = Path.Combine(folder, "EnduranceGamingProcess");
            // A copy of sleep under the target name gives a live process with that name, and the
            // mode bits make the copy executable.
            File.Copy("/bin/sleep", fake);
            File.SetUnixFileMode(fake, UnixFileMode.UserRead | UnixFileMode.UserExecute | UnixFileMode.UserWrite);
            using Process target = Process.Start(fake, "60");
            try
            {
                string log = Path.Combine(folder, "run.log");
                RunProgram("-logfile", log);

                Assert.Contains($"CloseEnduranceGamingProcess : {target.Id} does not have matching metadata", File.ReadAllText(log));
                Assert.False(target.HasExited);
            }
            finally
            {
                target.Kill();
                target.WaitForExit();
                Directory.Delete(folder, true);
            }
        }
    }
}
