/*
 * Tests the Parent extension on processes. The test process must have a parent that started no
 * later than itself, a child started here must name this process as its parent, and a process that
 * has exited must give null.
 */
using System;
using System.Diagnostics;
using Installer.Core.Extensions;
using Xunit;

namespace InstallerCore.Tests
{
    public class ProcessParentTests
    {
        [Fact]
        public void ParentOfThisProcessIsFound_AndThisProcessIsTheParentOfItsChild()
        {
            using var current = Process.GetCurrentProcess();
            using var parent = current.Parent();
            Assert.NotNull(parent);
            Assert.True(parent.StartTime <= current.StartTime);

            using var child = StartChild("60");
            try
            {
                using var childParent = child.Parent();

                Assert.Equal(Environment.ProcessId, childParent?.Id);
            }
            finally
            {
                // Killing the child in the finally block keeps the 60-second child from outliving
                // a failed check.
                child.Kill();
                child.WaitForExit();
            }
        }

        [Fact]
        public void EndedProcessHasNoParentAndDoesNotThrow()
        {
            using var child = StartChild("0");
            child.WaitForExit();

            Assert.Null(child.Parent());
        }

        /// <summary>A child that waits the given seconds (sleep here, ping on Windows).</summary>
        private static Process StartChild(string seconds)
        {
            // ping sends about one echo per second, so n + 1 echoes wait about n seconds.
            var startInfo = OperatingSystem.IsWindows()
                ? new ProcessStartInfo("ping", $"-n {int.Parse(seconds) + 1} 127.0.0.1")
                : new ProcessStartInfo("sleep", seconds);
            startInfo.UseShellExecute = false;
            // Redirecting the output keeps the child's text out of the test output.
            startInfo.RedirectStandardOutput = true;
            return Process.Start(startInfo)!;
        }
    }
}
