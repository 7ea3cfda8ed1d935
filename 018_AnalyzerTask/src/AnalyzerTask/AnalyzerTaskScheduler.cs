/*
 * Keeps one process-wide registry of analyzer tasks keyed by id, loads tasks from policy
 * configuration by reflection, and runs them together under a shared concurrency limit. Tasks
 * enter through RegisterTask, either directly or through RegisterTasksByATLConfigs, which checks
 * each configured path and signature before creating the instance. ScheduleTasks then discards the
 * previous run, builds one AnalyzerTaskExecution per registered task with its own start delay and
 * a shared semaphore, and starts them all. Callers can then wait, cancel or read the executions.
 * One lock object guards the task and execution dictionaries across all of these calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Intel.SUR.Common;

namespace AnalyzerTask
{
    /// <summary>
    /// Singleton: the constructor is private and the only instance is the static readonly
    /// _instance, so every caller shares the same task and execution state.
    /// </summary>
    public class AnalyzerTaskScheduler
    {
        /// <summary>
        /// Static, so it is shared by all uses; it is filled by AnalyzerTaskSetLogger, by the
        /// Logger setter, or lazily with a default logger on first read.
        /// </summary>
        private static SvcLogger _logger;

        /// <summary>
        /// Guards _tasks, _taskExecutions, the semaphore and the random generator; Monitor locks
        /// are reentrant, so methods holding it may call GetTask, which takes it again.
        /// </summary>
        private readonly object _lock;
        private Dictionary<string, AnalyzerTaskBase> _tasks;
        /// <summary>
        /// Stays null until the first ScheduleTasks, so the execution getters and WaitAllTasks
        /// depend on that call having run.
        /// </summary>
        private Dictionary<string, AnalyzerTaskExecution> _taskExecutions;
        /// <summary>
        /// Shared by every execution of one schedule to cap how many run at once; it stays null
        /// when the configured degree is "no_throttle".
        /// </summary>
        private Semaphore _atlWorkerThreadPool;
        private Random r = null;

        private const string DefaultATLDegreeOfParallelismString = "half";

        private AnalyzerTaskScheduler()
        {
            _tasks = new Dictionary<string, AnalyzerTaskBase>();
            _lock = new object();
        }

        private static readonly AnalyzerTaskScheduler _instance = new AnalyzerTaskScheduler();

        public static AnalyzerTaskScheduler Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Only the first non-null logger sticks; later calls are ignored, unlike the Logger
        /// setter, which replaces any existing logger with a non-null value.
        /// </summary>
        public static void AnalyzerTaskSetLogger(SvcLogger logger)
        {
            if(null == _logger)
            {
                _logger = logger;
            }
        }
        

        public SvcLogger Logger
        {
            get
            { 
                if(null == _logger)
                {
                    _logger = new SvcLogger(Intel.SUR.Config.Folders.DefaultDataPathStr, "AnalyzerTaskScheduler", "SURV8_2_log_SurSvc.txt");
                }
                return _logger;
            }
            set
            {
                if (null != value)
                {
                    _logger = value;
                }
            }
        }

        public int GetNumOfTasks()
        {
            lock (_lock)
            {
                return _tasks.Count();
            }
        }

        /// <summary>
        /// Throws on a blank id and returns null, after logging a warning, for an id that is not
        /// registered. GetTasks and the dependency walk rely on that null rather than an exception.
        /// </summary>
        public AnalyzerTaskBase GetTask(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("invalid task id");
            }

            lock (_lock)
            {
                if (null == _tasks)
                {
                    throw new InvalidOperationException("tasks is null");
                }
                else if (_tasks.ContainsKey(id))
                {
                    return _tasks[id];
                }
                else
                {
                    Logger.Log(SvcLogger.LogLevel.Warning, "Task not found. ID: " + id);
                }
                return null;
            }
        }

        /// <summary>
        /// Resolves each id through GetTask, dropping ids that are not registered, so the result
        /// can be shorter than the input.
        /// </summary>
        public IEnumerable<AnalyzerTaskBase> GetTasks(IEnumerable<string> ids)
        {
            var tasks = new List<AnalyzerTaskBase>();

            if (ids.IsAny())
            {
                foreach (var id in ids)
                {
                    var task = GetTask(id);
                    if (task != null)
                    {
                        tasks.Add(task);
                    }
                }
            }
            return tasks;
        }

        /// <summary>
        /// The executions made by the last ScheduleTasks, so that a caller can report how each ended.
        /// </summary>
        public List<AnalyzerTaskExecution> GetTaskExecutions()
        {
            lock (_lock)
            {
                return null == _taskExecutions ? new List<AnalyzerTaskExecution>() : _taskExecutions.Values.ToList();
            }
        }

        /// <summary>
        /// Uses the dictionary indexer, so an id that was not scheduled raises KeyNotFoundException
        /// instead of returning null.
        /// </summary>
        public AnalyzerTaskExecution GetTaskExecution(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("invalid task id");
            }

            lock (_lock)
            {
                if (null == _taskExecutions)
                {
                    throw new InvalidOperationException("taskExecutions is null");
                }

                var task = _taskExecutions[id];
                return task;
            }
        }

        /// <summary>
        /// Rejects a path unless it starts with "${sur_bin}\" (compared in lower case) and contains
        /// no "..", so only files below that configured root can be loaded. The expanded path must
        /// also exist and, unless the config bypasses it, pass the signature check before the
        /// assembly is loaded.
        /// </summary>
        private void RegisterTaskByATLConfig(ATLConfig atlConfig)
        {
            if (null == atlConfig)
                throw new ArgumentNullException("atlConfig", "invalid atlConfig");

            if(string.IsNullOrWhiteSpace(atlConfig.ClassName))
                throw new ArgumentException("invalid class name");

            Logger.Log(SvcLogger.LogLevel.Information, "Registering ATL via config: " + atlConfig.ClassName);

            if (string.IsNullOrWhiteSpace(atlConfig.Path) || !atlConfig.Path.ToLower().StartsWith("${sur_bin}\\") || atlConfig.Path.Contains(".."))
            {
                throw new ApplicationException("Invalid path configuration for " + atlConfig.ClassName);
            }

            var processedPath = CommonHelper.ProcessPath(atlConfig.Path);
            if (string.IsNullOrWhiteSpace(processedPath) || !File.Exists(processedPath))
            {
                throw new FileNotFoundException("invalid path", processedPath);
            }

            if (!atlConfig.BypassDigitalSignatureCheck)
            {
                var result = DigitalSignature.GetSignerInfo(processedPath, Logger);

                if (!result)
                {
                    throw new ApplicationException("Invalid digital signature for the file: " + processedPath);
                }
            }
            else
            {
                Logger.Log(SvcLogger.LogLevel.Information, "Digital signature check bypassed for " + processedPath);
            }

            // CreateInstance can return null when the type is not an AnalyzerTaskBase; nothing is
            // registered in that case and no error is raised.
            var task = CreateInstance(processedPath, atlConfig.ClassName, atlConfig.Dependency, atlConfig.ParamString);
            if (task != null)
            {
                RegisterTask(task);
            }
        }

        /// <summary>
        /// Loads the assembly with Assembly.LoadFrom and looks the type up by its full name. It
        /// then calls the constructor that takes the dependency ids as a List&lt;string&gt; (or
        /// null) and the parameter string, in that order.
        /// </summary>
        internal static AnalyzerTaskBase CreateInstance(string assemblyPath, string className, string[] dependency, string paramString)
        {
            if (string.IsNullOrWhiteSpace(assemblyPath))
                throw new ArgumentException("invalid assemblyPath");

            if (string.IsNullOrWhiteSpace(className))
                throw new ArgumentException("invalid className");

            if (!File.Exists(assemblyPath))
                throw new ArgumentException("assembly file not found: " + assemblyPath);

            var assembly = Assembly.LoadFrom(assemblyPath);
            var type = assembly.GetType(className);
            if (type == null)
                throw new ArgumentException("Type not found. class name: " + className + ", assemblyPath: " + assemblyPath);

            var param = new object[] { null == dependency ? null : dependency.ToList(), paramString};
            // The "as" cast yields null when the created object is not an AnalyzerTaskBase.
            return Activator.CreateInstance(type, param) as AnalyzerTaskBase;
        }

        public void RegisterTasksByATLConfigs(ATLConfig[] atlConfigurations)
        {
            if (null == atlConfigurations || atlConfigurations.Count() == 0)
            {
                Logger.Log(SvcLogger.LogLevel.Warning, "RegisterTasksByATLConfigs: No ATL configuration information found.");
                return;
            }

            try
            {
                foreach (var atlConfig in atlConfigurations)
                {
                    // Each config has its own try/catch, so one bad entry is logged and the
                    // remaining entries are still registered.
                    try
                    {
                        RegisterTaskByATLConfig(atlConfig);
                    }
                    catch (Exception e)
                    {
                        Logger.Log(SvcLogger.LogLevel.Error,
                            $"failed to register analyzer task via ATL config. Class Name: {atlConfig.ClassName}, Details: {e.ToString()}");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.Error, "RegisterTasksByATLConfigs failed." + " Details: " + e.ToString());
            }
        }

        /// <summary>
        /// Maps the policy keyword to a worker count using the logical processor count. With 8
        /// processors, "single" gives 1, "quarter" 2, "half" 4 and "all" 8. With 2 processors,
        /// "quarter" computes 0 and Math.Max raises it to 1. Any unknown keyword falls through to
        /// the "half" rule.
        /// </summary>
        public int GetMaxATLWorkerThreadCount()
        {
            var ATLDegreeOfParallelsmString = GetATLDegreeOfParallelsmFromPolicy();

            Logger.Log(SvcLogger.LogLevel.Information, "ATLDegreeOfParallelism value: " + ATLDegreeOfParallelsmString);

            var logicalProcessors = System.Environment.ProcessorCount;
            Logger.Log(SvcLogger.LogLevel.Information, "# of logical processors: " + logicalProcessors);

            var ATLDegreeOfParallelism = 0;
            switch (ATLDegreeOfParallelsmString)
            {
                case "single":
                    ATLDegreeOfParallelism = 1;
                    break;
                case "quarter":
                    ATLDegreeOfParallelism = Math.Max(logicalProcessors / 4, 1);
                    break;
                case "all":
                    ATLDegreeOfParallelism = Math.Max(logicalProcessors, 1);
                    break;
                case "no_throttle":
                    // -1 means no limit; ResetATLWorkerThreadPool creates no semaphore for values
                    // that are not positive.
                    ATLDegreeOfParallelism = -1;
                    break;
                case DefaultATLDegreeOfParallelismString:
                default:
                    ATLDegreeOfParallelism = Math.Max(logicalProcessors / 2, 1);
                    break;
            }

            Logger.Log(SvcLogger.LogLevel.Information, "MaxATLWorkerThreadCount: " + ATLDegreeOfParallelism);

            #region Reporting

            MetricsCollector.Instance.LogConfiguration("ATLDegreeOfParallelism",
                ATLDegreeOfParallelism.ToString(), "sursvc", "", Logger);

            #endregion Reporting

            return ATLDegreeOfParallelism;
        }

        private string GetATLDegreeOfParallelsmFromPolicy()
        {
            if (PolicyManager.Instance != null && PolicyManager.Instance.Policy != null && !string.IsNullOrWhiteSpace(PolicyManager.Instance.Policy.ATLDegreeOfParallelism))
            {
                // Trimmed and lower-cased, so a policy value such as " All " matches the "all"
                // case.
                return PolicyManager.Instance.Policy.ATLDegreeOfParallelism.Trim().ToLower();
            }

            Logger.Log(SvcLogger.LogLevel.Information, "ATL degree of parallelism not defined. Returning the default " + DefaultATLDegreeOfParallelismString);
            return DefaultATLDegreeOfParallelismString;
        }

        /// <summary>
        /// Returns the task id on success and null on any failure, logging a warning instead of
        /// throwing. A null task, a blank id, another instance already holding the id, a
        /// self-dependency, or an exception from GetATLAssemblyVersion all produce null.
        /// </summary>
        public String RegisterTask(AnalyzerTaskBase task)
        {
            string AnalyzerTaskId = null;
            try
            {
                if(null == task || string.IsNullOrWhiteSpace(task.Id))
                {
                    throw new ArgumentException("invalid task");
                }
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.Warning, "Exception in RegisterTask with " + e.Message);
                return AnalyzerTaskId;
            }
            try
            {
                task.GetATLAssemblyVersion();
                lock (_lock)
                {
                    if(_tasks.ContainsKey(task.Id))
                    {
                        // Re-registering the same instance only logs a warning; the code then goes
                        // on to store the same object again and return its id.
                        if(_tasks[task.Id] == task)
                        {
                            Logger.Log(SvcLogger.LogLevel.Warning, "Task is already registered.  Ignoring the second registration.  TaskId: " + task.Id);
                        }
                        else
                        {
                            throw new ArgumentException("Cannot register a task with the same id. TaskId: " + task.Id);
                        }
                    }

                    // Only a direct self-reference is caught here; longer cycles are found by
                    // VerifySchedule.
                    if(task.Dependencies.Contains(task.Id))
                    {
                        throw new ArgumentException("a task cannot depend on itself. TaskId: " + task.Id);
                    }

                    _tasks[task.Id] = task;

                    Logger.Log(SvcLogger.LogLevel.Debug, "RegisterTask completed. TaskId: " + task.Id);

                    return task.Id;
                }
            }
            catch(Exception e)
            {
                AnalyzerTaskId = null;
                Logger.Log(SvcLogger.LogLevel.Warning, "Exception in RegisterTask with task " + task.Id + " " + e.Message);
            }
            return AnalyzerTaskId;
        }

        /// <summary>
        /// Returns the policy's ATL configuration only when it lists at least one ATL; otherwise,
        /// and on any exception, it returns null.
        /// </summary>
        public ATLConfigs GetATLConfiguration(PolicyContent policy, string configPathStr)
        {
            try
            {
                if (policy != null && policy.ATLConfiguration != null && policy.ATLConfiguration.ATLs != null && policy.ATLConfiguration.ATLs.Count() != 0)
                {
                    Logger.Log(SvcLogger.LogLevel.Information, "Getting ATLConfigs from policy");
                    return policy.ATLConfiguration;
                }

                Logger.Log(SvcLogger.LogLevel.Information, "No ATLConfigs found from policy");
                return null;
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.Warning, "Failed to GetATLConfiguration. Returning null. Details: " + e.ToString());
                return null;
            }
        }

        public void UnregisterTaskById(string id)
        {
            try
            {
                if(string.IsNullOrWhiteSpace(id)) return;

                lock (_lock)
                {
                    if(null != _tasks)
                        _tasks.Remove(id);
                }
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.Warning, "Exception in UnregisterTaskById with task " + id + " " + e.Message);
            }
        }

        /// <summary>
        /// With unregisterDependencies set, it also removes the task's direct dependencies. The
        /// recursive call passes false, so dependencies of those dependencies stay registered.
        /// Dependency ids that are not registered are skipped.
        /// </summary>
        public void UnregisterTask(AnalyzerTaskBase task, bool unregisterDependencies=false)
        {
            if (task == null) return;

            if(unregisterDependencies)
            {
                var dependencies = GetTasks(task.Dependencies);
                foreach (var dep in dependencies)
                {
                    UnregisterTask(dep, false);
                }
            }

            UnregisterTaskById(task.Id);
        }

        /// <summary>
        /// Leaves _taskExecutions untouched; executions from the last schedule remain until
        /// ClearAllTaskExecutions or the next ScheduleTasks.
        /// </summary>
        public void UnregisterAllTasks()
        {
            lock (_lock)
            {
                if(null != _tasks)
                    _tasks.Clear();
            }
        }

        /// <summary>
        /// Disposes every execution before clearing, so references previously handed out by the
        /// execution getters should not be used afterwards.
        /// </summary>
        public void ClearAllTaskExecutions()
        {
            lock (_lock)
            {
                if(null != _taskExecutions)
                {
                    foreach (var execution in _taskExecutions.Values)
                    {
                        execution.Dispose();
                    }
                    _taskExecutions.Clear();
                }
            }
        }
        private List<AnalyzerTaskBase> GetLeafTasks()
        {
            if (null == _tasks) return null;

            VerifyUnresolvedDependencies();

            var leafTaskIds = new Dictionary<string, int>();

            lock (_lock)
            {
                foreach (var t in _tasks.Values)
                {
                    foreach (var id in t.Dependencies)
                    {
                        if (leafTaskIds.ContainsKey(id))
                        {
                            ++leafTaskIds[id];
                        }
                        else
                        {
                            leafTaskIds[id] = 0;
                        }
                    }
                }

                return leafTaskIds.Where(c => c.Value == 0).Select(c => GetTask(c.Key)).ToList();
            }
        }

        private List<AnalyzerTaskBase> GetRootTasks()
        {
            if (null == _tasks) return null;

            VerifyUnresolvedDependencies();

            lock (_lock)
            {
                return _tasks.Values.Where(t => null == t.Dependencies || t.Dependencies.Count() == 0).ToList();
            }
        }

        /// <summary>
        /// Computes a start delay in milliseconds from the policy offset and jitter, returning 0
        /// when there is no policy or either value is negative. With offset 1000 and jitter 200,
        /// r.Next(400) minus 200 gives 800 to 1199. With offset 0 it gives 0 to jitter-1. With
        /// offset 100 and jitter 300, negative results are clamped to 0.
        /// </summary>
        public int GetNextDelayBetweenATLExecution()
        {
            var policy = Intel.SUR.Common.PolicyManager.Instance.Policy;
            if (policy == null)
            {
                return 0; // no delay is needed
            }

            var offset = policy.ATLExecutionDelayOffsetInMs;
            var jitter = policy.ATLExecutionDelayJitterInMs;
            if(offset < 0 || jitter < 0)
            {
                return 0;
            }
            if (jitter == 0)
            {
                return offset;
            }

            if (r == null)
            {
                r = new Random();
            }

            if (offset == 0)
            {
                return r.Next(jitter);
            }

            return Math.Max(offset + r.Next(jitter*2) - jitter, 0);
        }
        

        /// <summary>
        /// The order matters: old executions are disposed first, then the semaphore is rebuilt and
        /// the random generator reseeded. Next, one execution is created for every registered task,
        /// each with its own delay, and only after all exist is each one started. Failures to
        /// create or start a single execution are logged and skipped.
        /// </summary>
        public void ScheduleTasks(AnalyzerTaskExecutionOptions options)
        {
            try
            {
                // Runs before the lock is taken; ClearAllTaskExecutions takes the same lock
                // itself.
                ClearAllTaskExecutions();

                lock (_lock)
                {
                    ResetATLWorkerThreadPool();
                    
                    r = new Random();

                    if (null == _taskExecutions)
                        _taskExecutions = new Dictionary<string, AnalyzerTaskExecution>();

                    foreach (var task in _tasks.Values)
                    {
                        try
                        {
                            _taskExecutions.Add(task.Id, new AnalyzerTaskExecution(task, options, _atlWorkerThreadPool, GetNextDelayBetweenATLExecution()));
                        }
                        catch(Exception e)
                        {
                            Logger.Log(SvcLogger.LogLevel.Warning, "Cannot add the task " + task.Id + " execution due to exception on " + e.Message);
                        }
                    }

                    foreach (var execution in _taskExecutions.Values)
                    {
                        try
                        {
                            execution.StartTaskEx();
                        }
                        catch(Exception e)
                        {
                            Logger.Log(SvcLogger.LogLevel.Warning, "Cannot start the task execution " + execution.Id + " due to exception on " + e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.Error, "Exception in on ScheduleTasks on " + e.Message);
            }
        }

        /// <summary>
        /// Disposes the previous semaphore and creates a new one sized to the current policy, with
        /// all slots free. A non-positive count leaves it null.
        /// </summary>
        private void ResetATLWorkerThreadPool()
        {
            if(null != _atlWorkerThreadPool)
            {
                _atlWorkerThreadPool.Dispose();
            }
            _atlWorkerThreadPool = null;
            var maxATLWorkerThreadCount = GetMaxATLWorkerThreadCount();
            if(maxATLWorkerThreadCount > 0)
            {
                _atlWorkerThreadPool = new Semaphore(maxATLWorkerThreadCount, maxATLWorkerThreadCount);
            }
        }

        /// <summary>
        /// The Task objects are copied under the lock and waited on outside it, so cancellation and
        /// other locked calls are not blocked during the wait. A timeout is not reported, because
        /// the bool from Task.WaitAll is discarded. Faults from the tasks arrive as an exception
        /// and are logged.
        /// </summary>
        public void WaitAllTasks(int millisecondstimeout)
        {
            try
            {
                Task[] tasks;
                lock (_lock)
                {
                    tasks = _taskExecutions.Values.Select(t => t.TaskExecution).ToArray();
                }
                Task.WaitAll(tasks, millisecondstimeout);
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.Error, "Cannot wait for all the tasks to be completed due to exception on " + e.Message);
            }
        }

        /// <summary>
        /// Does nothing for a blank id, before any schedule exists, or for an id with no execution.
        /// </summary>
        public void CancelTaskExecution(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return;
            try
            {
                lock (_lock)
                {
                    if(null == _taskExecutions) return;

                    if (_taskExecutions.Keys.Contains(id))
                    {
                        _taskExecutions[id].TryCancelTaskExecution();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.Error, "Exception in CancelTaskExecution with task " + id + " on " + e.Message);
            }

        }

        /// <summary>
        /// Returns true when nothing is registered or both checks pass. Otherwise it logs the first
        /// failure and returns false; unresolved dependencies are checked before cycles.
        /// </summary>
        public bool VerifySchedule()
        {
            bool result = true;

            if (null == _tasks) return result;
            try
            {
                VerifyUnresolvedDependencies();
                VerifyCircularDependencies();
            }
            catch (Exception e)
            {
                result = false;
                Logger.Log(SvcLogger.LogLevel.Error, "Exception in VerifySchedule on " + e.Message);
            }
            return result;
        }

        private void VerifyUnresolvedDependencies()
        {
            lock (_lock)
            {
                if(null == _tasks) return;
                // Collects every distinct dependency id across tasks and subtracts the registered
                // ids. For example, if A depends on B and X and only A and B are registered, the
                // exception lists X.
                var allDependencies = _tasks.Values.SelectMany(t => t.Dependencies, (t, d) => d).Distinct();
                var allTaskIds = _tasks.Keys;
                var unresolvedDependencies = allDependencies.Except(allTaskIds);
                if(unresolvedDependencies != null && unresolvedDependencies.Count() != 0)
                {
                    throw new UnresolvedTasksException(unresolvedDependencies);
                }
            }
        }

        private void VerifyCircularDependencies()
        {
            lock (_lock)
            {
                if (null == _tasks) return;
                // Every task is used as a starting point with a fresh visited set, so cycles are
                // found even when no task is a clear entry point.
                foreach (var task in _tasks.Values.ToList())
                {
                    ThrowIfThereIsCycle(task, new HashSet<string>());
                }
            }
        }

        /// <summary>
        /// Depth-first walk where visited holds only the current path, because each branch gets its
        /// own copy. A-&gt;B-&gt;A therefore throws on A, while a diamond where two branches reach
        /// the same task does not. Tasks with no dependencies return before being added, which ends
        /// each branch. Dependency ids that are not registered resolve to null and are ignored.
        /// </summary>
        private void ThrowIfThereIsCycle(AnalyzerTaskBase task, HashSet<string> visited)
        {
            if (null == task || null == task.Dependencies || task.Dependencies.Count() == 0) return;

            if(visited == null) throw new ArgumentNullException("visited", "visited should be provided.");

            if(visited.Contains(task.Id))
                throw new CircularDependencyException(task.Id);

            visited.Add(task.Id);

            var dependencies = task.Dependencies.Select(id => GetTask(id));
            foreach(var d in dependencies)
            {
                var v = new HashSet<string>(visited);
                ThrowIfThereIsCycle(d, v);
            }
        }

        /// <summary>
        /// Returns the given task plus every task that depends on it, directly or transitively.
        /// With B depending on A and C depending on B, starting from A gives {A, B, C}. The set is
        /// both result and visited guard, so a task already in it is not walked again and cycles
        /// terminate. The caller must pass a non-null set.
        /// </summary>
        public HashSet<AnalyzerTaskBase> GetDedendants(AnalyzerTaskBase task, HashSet<AnalyzerTaskBase> decendants)
        {
            if (null == task) return decendants;
            if (decendants.Contains(task)) return decendants;
            decendants.Add(task);
            lock (_lock)
            {
                var dependents = _tasks.Where(t => t.Value.Dependencies.Contains(task.Id)).Select(t => t.Value).Distinct();
                foreach (var d in dependents)
                {
                    GetDedendants(d, decendants);
                }
            }
            return decendants;
        }
    }

    /// <summary>
    /// Thrown by VerifyUnresolvedDependencies; the message joins the missing ids with commas.
    /// </summary>
    public class UnresolvedTasksException : ApplicationException
    {
        public UnresolvedTasksException(IEnumerable<string> unresolvedTasks) : base("Cannot resolve the following tasks as dependencies: " + string.Join(", ", unresolvedTasks) + ".")
        {
        }
    }

    /// <summary>
    /// Thrown by ThrowIfThereIsCycle with the id of the first task met again on the current
    /// dependency path.
    /// </summary>
    public class CircularDependencyException : ApplicationException
    {
        public CircularDependencyException(string taskId) : base("Cycle has been detected for a task: " + taskId + ".")
        {
        }
    }
}
