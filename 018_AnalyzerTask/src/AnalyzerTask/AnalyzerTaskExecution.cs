/*
 * Runs one analyzer task as a TPL Task: the constructor wraps DoExecute in an unstarted Task tied
 * to its own cancellation source, and StartTaskEx starts it. DoExecute waits for the Tasks of all
 * dependencies, found by id through AnalyzerTaskScheduler.Instance. It then runs Execute on a
 * dedicated thread whose priority comes from policy. That thread takes a slot from a Semaphore
 * shared by all executions and always gives back a slot it took, which caps how many tasks run at
 * once. The calling thread waits up to the policy timeout, and a failed or timed-out run cancels the
 * token so the Task ends canceled.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;
using System.Security.AccessControl;

using Intel.SUR.Common;

namespace AnalyzerTask
{
    /// <summary>
    /// Represents an execution of an <see cref="AnalyzerTaskBase"/> object instance.
    /// </summary>
    public class AnalyzerTaskExecution : IDisposable
    {
        /// <summary>
        /// Used when there is no policy or the policy value is not positive; 900000 ms is 15
        /// minutes.
        /// </summary>
        private const int DefaultATLExecutionTimeoutInMS = 900000;
        private AnalyzerTaskBase _analyzerTask;
        private Task _taskExecution;
        private CancellationTokenSource _cancelTokenSource;
        private int _executionDelayInMs;

        private readonly SvcLogger _logger;
        /// <summary>
        /// Shared with other executions to cap concurrent task runs; null removes the limit.
        /// </summary>
        private readonly Semaphore _atlWorkerThreadPool;
        
        public Task TaskExecution
        {
            get
            {
                return _taskExecution;
            }
        }

        /// <summary>
        /// The constructor accepts a null task, so this accessor and the two below throw instead of
        /// returning null.
        /// </summary>
        public AnalyzerTaskBase AnalyzerTask
        {
            get
            {
                if (_analyzerTask == null)
                {
                    throw new InvalidOperationException("AnalyzerTask is null.");
                }

                return _analyzerTask;
            }
        }

        public List<string> Dependencies
        {
            get
            {
                if (_analyzerTask == null)
                {
                    throw new InvalidOperationException("AnalyzerTask is null.");
                }

                return _analyzerTask.Dependencies;
            }
        }

        public string Id
        {
            get
            {
                if (_analyzerTask == null)
                {
                    throw new InvalidOperationException("AnalyzerTask is null.");
                }

                return _analyzerTask.Id;
            }
        }

        public AnalyzerTaskExecution(AnalyzerTaskBase task, AnalyzerTaskExecutionOptions options, Semaphore atlWorkerThreadPool, int executionDelayInMs = 0)
        {
            _analyzerTask = task;
            _cancelTokenSource = new CancellationTokenSource();
            // The token is also passed to the Task, so if it is canceled before the Task starts,
            // DoExecute never runs.
            _taskExecution = new Task(
                () => DoExecute(options, _cancelTokenSource),
                _cancelTokenSource.Token);
        
            // Taken from the scheduler singleton, so the scheduler must exist before any execution
            // is created.
            _logger = AnalyzerTaskScheduler.Instance.Logger;
            _atlWorkerThreadPool = atlWorkerThreadPool;
            _executionDelayInMs = executionDelayInMs;

        }

        /// <summary>
        /// Gets the list of tasks that this task instance depends on.
        /// </summary>
        /// <remarks>
        /// GetDependencies returns a collection of <see cref="Task"/> objects that specify the tasks that this task instance depends on.
        /// </remarks>
        private IEnumerable<Task> GetDependencies(List<string> dependencies)
        {
            List<AnalyzerTaskExecution> dependentTaskExecutions = new List<AnalyzerTaskExecution>();
            foreach (string dependencyTaskID in dependencies)
            {
                dependentTaskExecutions.Add(AnalyzerTaskScheduler.Instance.GetTaskExecution(dependencyTaskID));
            }
            IEnumerable<Task> tasks = dependentTaskExecutions.Select(t => t.TaskExecution);

            return tasks;
        }

        /// <summary>
        /// Starts the analyzer task execution.
        /// </summary>	       
        public void StartTaskEx()
        {
            try
            {
                // Start may succeed only once per execution. A second call throws
                // InvalidOperationException, which is caught and logged like any other failure
                // here.
                if (_taskExecution == null)
                {
                    if (_analyzerTask == null)
                    {
                        // this is probably because AnalyzerTaskExecution class constructor has not been handling properly
                        throw new InvalidOperationException("AnalyzerTaskExecution has not been created properly.  analyzerTask is null.");
                    }
                    throw new InvalidOperationException("AnalyzerTaskExecution has not been created properly. TaskExecution is null TaskId: " + Id);
                }

                // schedule this task to be started as soon as scheduler done so	
                _taskExecution.Start();
            }
            catch (Exception e)
            {
                _logger.Log(SvcLogger.LogLevel.Error, "Exception in StartTaskEx on " + e.Message);
            }
        }

		/// <summary>
		/// Call this function to cancel the task execution.		
		/// </summary>
        public void TryCancelTaskExecution()
		{
            TryCancelTaskExecution(_cancelTokenSource);
		}

        /// <summary>
        /// Call this function to cancel the task execution.		
        /// </summary>
        public void TryCancelTaskExecution(CancellationTokenSource cancelTokenSource)
        {
            try
            {
                if (cancelTokenSource == null)
                {
                    throw new InvalidOperationException("Cannot cancel the task execution. cancelTokenSource is null.");
                }

                // Cancellation is observed only at the ThrowIfCanceled checks and the dependency
                // wait in DoExecute. The task's own Execute receives no token.
                cancelTokenSource.Cancel();
            }
            catch (Exception e)
            {
                _logger.Log(SvcLogger.LogLevel.Error, "Exception in TryCancelTaskExecution on " + e.Message);
            }
        }
			   
        //maintain the logical run loop
        private void ThrowIfCanceled(CancellationTokenSource cancelTokenSource)
        {
            if (cancelTokenSource.IsCancellationRequested)
            {
                HandleCancellationRequest(cancelTokenSource);
            }
        }

        private void HandleCancellationRequest(CancellationTokenSource cancelTokenSource)
        {
            _logger.Log(SvcLogger.LogLevel.Warning, "Task has been canceled. TaskId: " + Id);
            // Throwing OperationCanceledException with the Task's own token makes the Task end as
            // Canceled rather than Faulted.
            cancelTokenSource.Token.ThrowIfCancellationRequested();
        }

        private int GetATLExecutionTimeout()
        {
            // For example, a policy value of 60000 gives 60000 ms, while a missing policy or a
            // value of 0 falls back to 900000 ms.
            return (PolicyManager.Instance.Policy != null && PolicyManager.Instance.Policy.ATLExecutionTimeoutInMS > 0) ? PolicyManager.Instance.Policy.ATLExecutionTimeoutInMS : DefaultATLExecutionTimeoutInMS;
        }
       
       /// <summary>
       /// Executes the encapsulated AnalyzerTask object's Execute method.
	   /// <param name="options">
	   /// The AnalyzerTaskExecutionOptions object used for task execution.
	   /// </param>
	   /// <param name="cancelTokenSource">
	   /// The CancellationTokenSource object used to observe cancelation events.
	   /// </param>
       /// </summary>
       public void DoExecute(AnalyzerTaskExecutionOptions options, CancellationTokenSource cancelTokenSource)
        {
           // The cancellation source is disposed when DoExecute returns, however it leaves.
           using (cancelTokenSource)
           {
                ThrowIfCanceled(cancelTokenSource);
				
                try
                {
                    _logger.Log(SvcLogger.LogLevel.Debug, "Analyzer task execution is scheduled. TaskId: " + Id);

                    // Waits for all of the provided Task objects to complete execution.
                    IEnumerable<Task> taskExecutions = GetDependencies(_analyzerTask.Dependencies);
                    // Returns when every dependency has finished, or throws
                    // OperationCanceledException if this token is canceled first. A dependency
                    // that ended canceled or faulted makes WaitAll throw AggregateException, which
                    // the catch below logs and rethrows, so failure spreads along the dependency
                    // chain. A dependency that has not started keeps this wait blocked.
                    Task.WaitAll(taskExecutions.ToArray<Task>(), cancelTokenSource.Token);
                    
					ThrowIfCanceled(cancelTokenSource);
                														
					// Set before the worker starts, so LogAtlMessage inside Execute finds the
					// options and their logger.
					_analyzerTask.ExecutionOption = options;
					_analyzerTask.Logger = options.Logger;
                    int timeout = GetATLExecutionTimeout();

                    // Since Execute will run in a background thread, switch the current thread culture to Invariant culture
                    // to ensure that there will be no localization issue when ATLs will feed parameters, queries, etc (to SQLite, etc)
                    CultureOps.SwitchToInvariantCulture();
                    // Culture is held per thread, and a new thread does not take its creator's
                    // culture, so the worker switches its own culture again.
                    Thread atlWorkerThread = new Thread(() =>
                    {
                        // Since Execute will run in a background thread, switch the current thread culture to Invariant culture
                        // to ensure that there will be no localization issue when ATLs will feed parameters, queries, etc (to SQLite, etc)
                        CultureOps.SwitchToInvariantCulture();
                        Stopwatch atlRunTime = null;
                        bool atlRunFailed = false;
                        bool slotTaken = false;
                        try
                        {
                            // The slot is taken on the worker thread, so time spent waiting for it
                            // counts against the Join timeout below.
                            WaitForATLWorkerThreadPool();
                            slotTaken = true;

                            _logger.Log(SvcLogger.LogLevel.Debug, "ATL worker thread ready to start.  Task ID: " + _analyzerTask.Id);

                            if (_executionDelayInMs > 0)
                            {
                                _logger.Log(SvcLogger.LogLevel.Debug, string.Format("Analyzer task execution will be delayed. Task Id: {0}, Delay: {1} ms", _analyzerTask.Id, _executionDelayInMs));
                                System.Threading.Thread.Sleep(_executionDelayInMs);
                            }
 
                            // The stopwatch starts after the slot wait and the delay, so the
                            // logged run time covers Execute alone.
                            atlRunTime = Stopwatch.StartNew();

                            _logger.Log(SvcLogger.LogLevel.Debug, string.Format("ATL worker thread started for {0} with thread priority: {1}", _analyzerTask.Id, System.Threading.Thread.CurrentThread.Priority.ToString()));
                            _analyzerTask.Execute(options);
                        }
                        catch (ThreadAbortException)
                        {
                            atlRunFailed = true;
                            TryCancelTaskExecution(cancelTokenSource);
                            _logger.Log(SvcLogger.LogLevel.Warning, "ATL canceled: " + _analyzerTask.Id);
                        }
                        catch (Exception e)
                        {
                            atlRunFailed = true;
                            // Canceling here lets the outer thread's final ThrowIfCanceled end the
                            // Task as canceled.
                            TryCancelTaskExecution(cancelTokenSource);
                            _logger.Log(SvcLogger.LogLevel.Error, "ATL execution failed. Canceling " + _analyzerTask.Id + ". Details: " + e.ToString());
                        }
                        finally
                        {
                            // A null stopwatch means Execute was never reached, so no run time
                            // metric is logged.
                            if (atlRunTime != null)
                            {
                                atlRunTime.Stop();
                                MetricsCollector.Instance.LogExecutionTime(_analyzerTask.Id, "performanalyzertasks", "AtlRunTime", atlRunTime.ElapsedMilliseconds, atlRunFailed, _analyzerTask.AssemblyVersion.ToString(), _logger);
                                _logger.Log(SvcLogger.LogLevel.Debug, "Analyzer task execution completed. TaskId: " + Id + ". Duration: " + atlRunTime.ElapsedMilliseconds + " ms");
                            }
                            else
                            {
                                _logger.Log(SvcLogger.LogLevel.Debug, "Analyzer task execution completed. TaskId: " + Id + ". Duration: unknown");
                            }
                            // Inside finally so the slot is returned even when Execute throws.
                            if (slotTaken)
                            {
                                ReleaseATLWorkerThreadPool();
                            }
                            CultureOps.SwitchToLocalCulture();
                        }
                    });
                    atlWorkerThread.Priority = PolicyManager.Instance.GetALTWorkerThreadPriority();
                    atlWorkerThread.Start();
                    // Join returns false if the worker is still running when the timeout expires.
                    bool executionSucceeded = atlWorkerThread.Join(timeout);
                    if (!executionSucceeded)
                    {
                        _logger.Log(SvcLogger.LogLevel.Warning, "ATL timed out. Aborting  " + _analyzerTask.Id);
                        // Interrupt takes effect only when the worker is blocked in a wait, sleep
                        // or join. It then raises ThreadInterruptedException there, and the
                        // worker's general catch treats that as a failed run. Either way the
                        // timed-out run is canceled here.
                        atlWorkerThread.Interrupt();
                        TryCancelTaskExecution(cancelTokenSource);
                    }
                    CultureOps.SwitchToLocalCulture();
                    ThrowIfCanceled(cancelTokenSource);
				}
				catch (Exception e)
				{
					// Cancellation was already logged as a warning, so only other exceptions are
					// logged as errors. All of them are rethrown so the Task records the outcome.
					if (!(e is OperationCanceledException))
					{					
						_logger.Log(SvcLogger.LogLevel.Error, string.Format("Task failed. TaskId: {0}\nDetails: {1}", Id, e));						
                    }
                    throw;
				}
           }
        }
        
        #region Private Methods

        private void WaitForATLWorkerThreadPool()
        {
            try
            {
                if (_atlWorkerThreadPool != null)
                {
                    _logger.Log(SvcLogger.LogLevel.Debug, "ATL worker thread is waiting for a slot from ATL worker thread pool. Task ID: " + _analyzerTask.Id);
                    _atlWorkerThreadPool.WaitOne();
                }
            }
            catch (Exception e)
            {
                _logger.Log(SvcLogger.LogLevel.Error, "WaitForATLWorkerThreadPool failed. Details: " + e.ToString());
                throw;
            }
        }

        private void ReleaseATLWorkerThreadPool()
        {
            try
            {
                if (_atlWorkerThreadPool != null)
                {
                    _atlWorkerThreadPool.Release();
                    _logger.Log(SvcLogger.LogLevel.Debug, "ATL worker thread released a slot back to ATL worker thread pool. Task ID: " + _analyzerTask.Id);
                }
            }
            catch (Exception e)
            {
                _logger.Log(SvcLogger.LogLevel.Error, "ReleaseATLWorkerThreadPool failed. Details: " + e.ToString());
            }
        }
        #endregion

        #region IDisposable Support
        private bool disposed = false; // To detect redundant calls

        /// <summary>
        /// Only sets the disposed flag; this class releases nothing here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects).
                }

                disposed = true;
            }
        }

        ~AnalyzerTaskExecution()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
