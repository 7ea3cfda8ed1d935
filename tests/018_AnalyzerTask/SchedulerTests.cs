/*
 * Tests the process-wide AnalyzerTaskScheduler: worker thread counts from the policy, dependency
 * order, timeout cancellation, schedule checks and config-based registration. The constructor and
 * Dispose both clear executions and registrations and set the shared policy, so each test starts
 * and leaves a clean singleton. TimedTask and BusyTask record Stopwatch timestamps around Execute.
 * A zero timestamp means Execute never reached that point.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AnalyzerTestSupport;
using Intel.SUR.Common;
using Xunit;

namespace AnalyzerTask.Tests
{
    /// <summary>The scheduler and the policy are process-wide: these tests run one at a time.</summary>
    [CollectionDefinition("Scheduler", DisableParallelization = true)]
    public class SchedulerCollection
    {
    }

    [Collection("Scheduler")]
    public class SchedulerTests : IDisposable
    {
        private readonly TempFolder _folder = new TempFolder();
        /// <summary>
        /// The singleton keeps registered tasks and executions between tests, which is why the
        /// constructor and Dispose reset it.
        /// </summary>
        private readonly AnalyzerTaskScheduler _scheduler = AnalyzerTaskScheduler.Instance;

        public SchedulerTests()
        {
            _scheduler.Logger = new SvcLogger(_folder.Path, "test", "log.txt");
            _scheduler.ClearAllTaskExecutions();
            _scheduler.UnregisterAllTasks();
            PolicyManager.Instance.Policy = new PolicyContent { ATLDegreeOfParallelism = "all" };
        }

        public void Dispose()
        {
            _scheduler.ClearAllTaskExecutions();
            _scheduler.UnregisterAllTasks();
            PolicyManager.Instance.Policy = null;
            _folder.Dispose();
        }

        private string Log()
        {
            return File.ReadAllText(_folder.File("log.txt"));
        }

        /// <summary>Records when its Execute starts and ends.</summary>
        public class TimedTask : AnalyzerTaskBase
        {
            public long StartTicks;
            public long EndTicks;
            private readonly int _sleepMs;

            public TimedTask(string id, int sleepMs, params string[] dependencies)
                : base(id, new List<string>(dependencies))
            {
                _sleepMs = sleepMs;
            }

            public override void Execute(AnalyzerTaskExecutionOptions options)
            {
                StartTicks = Stopwatch.GetTimestamp();
                Thread.Sleep(_sleepMs);
                EndTicks = Stopwatch.GetTimestamp();
            }
        }

        /// <summary>
        /// Each case gives either a fixed count (divisor 0) or ProcessorCount divided by the
        /// divisor. "single" gives 1, "all" gives all processors, "no_throttle" gives -1, and null
        /// or unknown values give the same result as "HALF".
        /// </summary>
        [Theory]
        [InlineData("single", 1, 0)]
        [InlineData("quarter", 0, 4)]
        [InlineData("HALF", 0, 2)]
        [InlineData(null, 0, 2)]
        [InlineData("unknown", 0, 2)]
        [InlineData("all", 0, 1)]
        [InlineData("no_throttle", -1, 0)]
        public void MaxWorkerThreadCount_FollowsPolicy(string degree, int fixedCount, int divisor)
        {
            PolicyManager.Instance.Policy = new PolicyContent { ATLDegreeOfParallelism = degree };
            // Math.Max keeps divided counts at least 1: with 3 processors, "quarter" gives 3 / 4 =
            // 0, raised to 1.
            int expected = divisor == 0 ? fixedCount : Math.Max(Environment.ProcessorCount / divisor, 1);

            Assert.Equal(expected, _scheduler.GetMaxATLWorkerThreadCount());
        }

        [Fact]
        public void DependentTask_StartsAfterItsDependencyEnds()
        {
            var first = new TimedTask("First", 300);
            var second = new TimedTask("Second", 0, "First");
            // The dependent task is registered first, so only the dependency, not registration
            // order, can make it start after First.
            _scheduler.RegisterTask(second);
            _scheduler.RegisterTask(first);
            Assert.True(_scheduler.VerifySchedule());

            _scheduler.ScheduleTasks(new AnalyzerTaskExecutionOptions { Logger = _scheduler.Logger, SystemGuid = "G" });
            // WaitAllTasks is given up to ten seconds, far more than the 300 ms First sleeps.
            _scheduler.WaitAllTasks(10000);

            Assert.NotEqual(0, first.EndTicks);
            Assert.True(second.StartTicks >= first.EndTicks, "the dependent task started before its dependency ended");
        }

        /// <summary>Busy for the given time without waiting, so an interrupt cannot stop it.</summary>
        public class BusyTask : TimedTask
        {
            private readonly int _busyMs;

            public BusyTask(string id, int busyMs) : base(id, 0)
            {
                _busyMs = busyMs;
            }

            public override void Execute(AnalyzerTaskExecutionOptions options)
            {
                StartTicks = Stopwatch.GetTimestamp();
                // The loop checks the clock without sleeping or waiting, so it runs the full time
                // even after the scheduler cancels.
                while (Stopwatch.GetElapsedTime(StartTicks).TotalMilliseconds < _busyMs)
                {
                }
                EndTicks = Stopwatch.GetTimestamp();
            }
        }

        [Fact]
        public void TaskPastItsTimeout_IsCanceled_AndItsDependentDoesNotRun()
        {
            // The policy timeout of 200 ms is well under the 1000 ms the task stays busy.
            PolicyManager.Instance.Policy = new PolicyContent { ATLDegreeOfParallelism = "all", ATLExecutionTimeoutInMS = 200 };
            var busy = new BusyTask("Busy", 1000);
            var dependent = new TimedTask("Dependent", 0, "Busy");
            _scheduler.RegisterTask(busy);
            _scheduler.RegisterTask(dependent);

            _scheduler.ScheduleTasks(new AnalyzerTaskExecutionOptions { Logger = _scheduler.Logger, SystemGuid = "G" });
            _scheduler.WaitAllTasks(10000);
            // WaitAllTasks can return while the canceled task is still spinning. Waiting for
            // EndTicks gives the dependent a chance to start if the scheduler were going to start
            // it.
            Assert.True(SpinWait.SpinUntil(() => busy.EndTicks != 0, 5000));

            // The execution that passed its timeout reports Canceled, and a StartTicks of 0 shows
            // its dependent never ran.
            Assert.Equal(TaskStatus.Canceled, _scheduler.GetTaskExecutions().Single(e => e.Id == "Busy").TaskExecution.Status);
            Assert.Equal(0, dependent.StartTicks);
        }

        [Fact]
        public void VerifySchedule_IsFalseForADependencyNoTaskProvides()
        {
            // No registered task is called "Missing", and the logged message names the missing
            // dependency.
            _scheduler.RegisterTask(new TimedTask("Lonely", 0, "Missing"));

            Assert.False(_scheduler.VerifySchedule());
            Assert.Contains("Missing", Log());
        }

        [Fact]
        public void VerifySchedule_IsFalseForACycleWhoseTasksHaveTwoDependents()
        {
            // First and Second depend on each other, and each also has one more dependent task.
            _scheduler.RegisterTask(new TimedTask("First", 0, "Second"));
            _scheduler.RegisterTask(new TimedTask("Second", 0, "First"));
            _scheduler.RegisterTask(new TimedTask("OnFirst", 0, "First"));
            _scheduler.RegisterTask(new TimedTask("OnSecond", 0, "Second"));

            Assert.False(_scheduler.VerifySchedule());
            Assert.Contains("Cycle has been detected", Log());
        }

        /// <summary>
        /// The first two paths are refused for their location even with the signature check
        /// bypassed. The first is absolute and the second climbs out of ${SUR_BIN}. The third path
        /// is accepted, but without the bypass it fails on its signature.
        /// </summary>
        [Theory]
        [InlineData(@"C:\tasks\Some.dll", true, "Invalid path configuration")]
        [InlineData(@"${SUR_BIN}\..\Some.dll", true, "Invalid path configuration")]
        [InlineData(@"${SUR_BIN}\AnalyzerTask.Tests.dll", false, "Invalid digital signature")]
        public void RegisterByConfig_RefusesBadPathOrUnverifiedSignature(string path, bool bypass, string logged)
        {
            _scheduler.RegisterTasksByATLConfigs(new[]
            {
                new ATLConfig { ClassName = typeof(TimedTask).FullName, Path = path, BypassDigitalSignatureCheck = bypass }
            });

            // Whatever the reason for refusal, no task is registered and the reason appears in the
            // log.
            Assert.Equal(0, _scheduler.GetNumOfTasks());
            Assert.Contains(logged, Log());
        }
    }
}
