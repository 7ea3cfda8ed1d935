/*
 * Starts the analyzer tasks on a collector database, as the service that ran them did:
 * loads the policy, registers the tasks its ATL configurations name, verifies and schedules them
 * with the execution options made from the command line, and waits for all of them.
 *
 *   AnalyzerTaskHost --db <collector database> --data <data folder> [--policy <policy.json>] [--guid <system GUID>]
 *
 * The reports (*.V8) and the log SURV8_2_log_SurSvc.txt go to the data folder, where the tasks also
 * keep their temporary databases (*.atldb, removed at the start of a run, but for the stores that tasks add to). The policy defaults
 * to default-policy.json beside the program; the GUID defaults to the policy's SystemGuid.
 * Exit code: 0 when every configured task was registered and ran to completion, 1 when one was
 * not registered or ended faulted or cancelled, 2 for bad input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AnalyzerTask;
using Intel.SUR.Common;

namespace AnalyzerTaskHost
{
    public static class Program
    {
        public const string DefaultPolicyFileName = "default-policy.json";
        public const string LogFileName = "SURV8_2_log_SurSvc.txt";

        private const string Usage = "usage: AnalyzerTaskHost --db <collector database> --data <data folder> [--policy <policy.json>] [--guid <system GUID>]";

        public static int Main(string[] args)
        {
            Dictionary<string, string> options = ParseArguments(args);
            if (options == null || !options.ContainsKey("db") || !options.ContainsKey("data"))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            string dbPath = Path.GetFullPath(options["db"]);
            string dataFolder = Path.GetFullPath(options["data"]);
            string policyPath = options.ContainsKey("policy")
                ? Path.GetFullPath(options["policy"])
                : Path.Combine(AppContext.BaseDirectory, DefaultPolicyFileName);

            if (!File.Exists(dbPath))
            {
                Console.Error.WriteLine("collector database not found: " + dbPath);
                return 2;
            }
            Directory.CreateDirectory(dataFolder);

            // 1. The logger of the scheduler and of the tasks.
            var logger = new SvcLogger(dataFolder, "AnalyzerTaskHost", LogFileName);
            AnalyzerTaskScheduler.AnalyzerTaskSetLogger(logger);
            // AnalyzerTaskSetLogger keeps a logger set before; a later run in the same process logs here too.
            AnalyzerTaskScheduler.Instance.Logger = logger;

            // 2. The policy.
            if (!PolicyManager.Instance.LoadPolicy(policyPath, logger))
            {
                Console.Error.WriteLine("cannot load the policy: " + policyPath);
                return 2;
            }
            PolicyContent policy = PolicyManager.Instance.Policy;

            string systemGuid = options.ContainsKey("guid") ? options["guid"] : policy.SystemGuid;
            Guid parsed;
            if (string.IsNullOrWhiteSpace(systemGuid) || !Guid.TryParse(systemGuid, out parsed))
            {
                Console.Error.WriteLine("a system GUID is needed: --guid <GUID> or SystemGuid in the policy");
                return 2;
            }

            // 3. The tasks of the policy's ATL configurations.
            AnalyzerTaskScheduler scheduler = AnalyzerTaskScheduler.Instance;
            scheduler.ClearAllTaskExecutions();
            scheduler.UnregisterAllTasks();
            ATLConfigs configs = scheduler.GetATLConfiguration(policy, policyPath);
            ATLConfig[] atls = configs == null ? new ATLConfig[0] : configs.ATLs;
            scheduler.RegisterTasksByATLConfigs(atls);
            int registered = scheduler.GetNumOfTasks();
            Console.WriteLine("Registered {0} of {1} analyzer tasks.", registered, atls.Length);

            // 4. Verify, schedule, wait.
            if (!scheduler.VerifySchedule())
            {
                Console.Error.WriteLine("The task schedule is not valid (see the log " + Path.Combine(dataFolder, LogFileName) + ").");
                return 1;
            }

            // The tasks build their temporary databases (*.atldb) anew in the data folder; those of
            // an earlier run would make their CREATE TABLE statements fail. The stores that tasks add
            // to from run to run stay.
            var keptStores = new[] { BoundnessEventsAnalyzerTask.BoundnessEventsAnalyzerTask.BoundnessDbName, PnPEventsDb.ATLDbName };
            foreach (string workDb in Directory.GetFiles(dataFolder, "*.atldb").Where(f => !keptStores.Contains(Path.GetFileName(f))))
            {
                logger.Log(SvcLogger.LogLevel.Information, "Removing the previous run's " + Path.GetFileName(workDb));
                CommonHelper.SafeDeleteFile(workDb, logger);
            }

            var executionOptions = new AnalyzerTaskExecutionOptions
            {
                StartTime = DateTime.Now,
                LastAnalysisTime = DateTime.Now,
                Logger = logger,
                SystemGuid = systemGuid,
                CollectorDataLocation = dataFolder,
                UploadDataLocation = dataFolder,
                IdcDatabaseFilename = dbPath,
                CollectorInstallLocation = AppContext.BaseDirectory
            };
            scheduler.ScheduleTasks(executionOptions);
            scheduler.WaitAllTasks(policy.ATLExecutionTimeoutInMS > 0 ? policy.ATLExecutionTimeoutInMS : Timeout.Infinite);

            bool allCompleted = registered == atls.Length;
            foreach (AnalyzerTaskExecution execution in scheduler.GetTaskExecutions().OrderBy(e => e.Id))
            {
                TaskStatus status = execution.TaskExecution.Status;
                Console.WriteLine("{0}: {1}", execution.Id, status);
                allCompleted &= status == TaskStatus.RanToCompletion;
            }
            Console.WriteLine("Reports and log are in " + dataFolder);
            return allCompleted ? 0 : 1;
        }

        private static Dictionary<string, string> ParseArguments(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Length; i++)
            {
                string name = args[i].TrimStart('-', '/');
                if (!args[i].StartsWith("-") || i + 1 >= args.Length
                    || !new[] { "db", "data", "policy", "guid" }.Contains(name, StringComparer.OrdinalIgnoreCase))
                {
                    return null;
                }
                options[name] = args[++i];
            }
            return options;
        }
    }
}
