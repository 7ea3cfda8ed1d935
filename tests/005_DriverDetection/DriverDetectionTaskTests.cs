/*
 * Runs the driver detection task in-process and uses the snapshot file and the task log to check
 * when it scans and when it skips. Start must come before the runs of each test: it resets the
 * static counter through reflection, sets the policy frequency, redirects the data home and
 * returns the snapshot path that the later checks use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AnalyzerTestSupport;
using Intel.SUR.Common;
using Xunit;

namespace DriverDetection.Tests
{
    /// <summary>
    /// The task keeps its scan counter in a static field and its snapshot under the local
    /// application data folder: each test points that folder (XDG_DATA_HOME) at its own temp
    /// folder and sets the counter back to its start value.
    /// </summary>
    [Collection("XDG_DATA_HOME")]
    public class DriverDetectionTaskTests
    {
        private const string Guid = "6f1c2d3e-1111-2222-3333-444455556666";

        /// <summary>
        /// On Unix, .NET resolves LocalApplicationData from XDG_DATA_HOME, so the returned path
        /// follows the variable set just before.
        /// </summary>
        internal static string UseDataHome(string folder)
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Intel\\SUR\\IDSA", "dsa-snapshot.xml");
        }

        private static string Start(TempFolder folder, int policyFrequency)
        {
            // The private static counter survives between tests, so it is reset to 2; from this
            // value with frequency 3, the task scans on runs 1, 4 and 7.
            typeof(DriverDetectionTask).GetField("driverDetectionCounter", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 2);
            PolicyManager.Instance.Policy = new PolicyContent { DriverDetectionFrequency = policyFrequency };
            return UseDataHome(folder.Path);
        }

        private static void Run(TempFolder folder)
        {
            TaskRunner.Execute(new DriverDetectionTask(null), TaskRunner.Options(folder.File("idc.db"), folder.File("data"), Guid));
        }

        [Fact]
        public void Execute_ScansOnTheFirstRunAndSkipsWhileTheSnapshotExists()
        {
            using (var folder = new TempFolder())
            {
                string snapshot = Start(folder, 0);

                Run(folder);
                Assert.True(File.Exists(snapshot));
                Assert.Contains("Scan Driver completed", TaskRunner.ReadLog(folder.File("data")));

                // Backdating the snapshot lets the last check prove that the second run left the
                // file untouched.
                File.SetLastWriteTimeUtc(snapshot, new DateTime(2020, 1, 1));
                Run(folder);
                Assert.Contains("dsa-snapshot.xml already exists. Skipping device scan.", TaskRunner.ReadLog(folder.File("data")));
                Assert.Equal(new DateTime(2020, 1, 1), File.GetLastWriteTimeUtc(snapshot));
            }
        }

        [Fact]
        public void Execute_ScansEveryPolicyFrequencyRuns()
        {
            using (var folder = new TempFolder())
            {
                string snapshot = Start(folder, 3);
                var scannedRuns = new List<int>();
                for (int run = 1; run <= 7; run++)
                {
                    Run(folder);
                    if (File.Exists(snapshot))
                    {
                        scannedRuns.Add(run);
                        // Deleting the snapshot after each scan keeps the skip-while-it-exists
                        // rule from hiding which runs the counter selects.
                        File.Delete(snapshot);
                    }
                }
                Assert.Equal(new[] { 1, 4, 7 }, scannedRuns);
            }
        }
    }
}
