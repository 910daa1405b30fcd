using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Intel.DCA.Common;

namespace AnalyzerTask
{
    /// <summary>
    /// A wrapper class for a class derived from AnalyzerTaskBase.
    /// Used to maintain the internal TPL task and for task execution/cancelation/dependency retrieval.
    /// </summary>
    public class AnalyzerTaskExecution : IDisposable
    {
        // the wrapped execution of the analyzer task
        private AnalyzerTaskBase _analyzerTask;

        // the internal task
        private Task _taskExecution;

        // the cancelation token
        private CancellationTokenSource _cancelTokenSource;

        // the time taken to execute the task
        private TimeSpan _duration;

        // logger used in debug logging
        private readonly SvcLogger _logger;

        private bool disposed = false;

        /// <summary>
        /// Expose internal task execution, read-only.
        /// </summary>
        public Task TaskExecution
        {
            get
            {
                return this._taskExecution;
            }
        }

        /// <summary>
        /// Get - AnalyzerTask
        /// </summary>
        public AnalyzerTaskBase AnalyzerTask {
            get
            {
                if (this._analyzerTask == null)
                {
                    throw new InvalidOperationException("AnalyzerTask is null.");
                }
                return this._analyzerTask;
            }
        }

        ///<summary>
        ///<para>Gets the Dependencies of this task.</para>
        ///</summary>
        public List<string> Dependencies
        {
            get
            {
                if (this._analyzerTask == null)
                {
                    throw new InvalidOperationException("AnalyzerTask is null.");
                }
                return this._analyzerTask.Dependencies;
            }
        }

        public string Id
        {
            get
            {
                if (this._analyzerTask == null)
                {
                    throw new InvalidOperationException("AnalyzerTask is null.");
                }
                return this._analyzerTask.Id;
            }
        }

        /// <summary>
        /// Get the execution time of the task.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return _duration;
            }
        }

        /// <summary>
        /// ctor.  Creates a new AnalyzerTaskExecution instance that wraps an derived instance of AnalyzerTaskBase.  The derived instance
        /// of AnalyzerTaskBase provides the Id property and Execute method.
        /// </summary>
        /// <param name="task">The instance of an AnalyzerTaskBase derived class.</param>
        public AnalyzerTaskExecution(AnalyzerTaskBase task, AnalyzerTaskExecutionOptions options)
        {
            this._analyzerTask = task;

            this._cancelTokenSource = new CancellationTokenSource();
            // The same token is passed to the Task, so cancelling before Start makes the task go
            // straight to Canceled without running DoExecute.
            this._taskExecution = new Task(() => this.DoExecute(options, this._cancelTokenSource), this._cancelTokenSource.Token);

            // Requires the scheduler singleton to exist before any execution is constructed.
            _logger = AnalyzerTaskScheduler.Instance.Logger;
        }

        /// <summary>
        /// Return an IEnumerable list of Task based on the dependency of the current task.
        /// </summary>
        /// <param name="dependencies">The dependency list to analyzer/param>
        /// <returns></returns>
        private IEnumerable<Task> GetDependencies(List<string> dependencies)
        {
            // Create a list of dependencies
            List<AnalyzerTaskExecution> tasks = new List<AnalyzerTaskExecution>();
            foreach (string t in dependencies)
            {
                // Each id is looked up in the scheduler; the ids must name executions registered
                // there, or the lookup result is used as is.
                tasks.Add(AnalyzerTaskScheduler.Instance.GetTaskExecution(t));
            }

            // Lazy: the scheduler lookups run when the sequence is enumerated, not here; a null
            // entry would fail at that point.
            return tasks.Select(t => t._taskExecution);
        }

        /// <summary>
        /// For thread-safty, it requires caller to lock on AnalyzerScheduler._stateLock
        /// </summary>
        public void StartTaskEx()
        {
            try
            {
                if (this._taskExecution == null)
                {
                    if (this._analyzerTask == null)
                    {
                        throw new InvalidOperationException("AnalyzerTaskExecution has not been created properly.  analyzerTask is null.");
                    }
                    throw new InvalidOperationException("AnalyzerTaskExecution has not been created properly. " +
                                                        "TaskExecution is null TaskId: " + this.Id);
                }
                // Task.Start throws if called twice or after cancellation; that exception is
                // caught and only logged.
                this._taskExecution.Start();
            }
            catch (Exception ex)
            {
                _logger.Log(SvcLogger.LogLevel.Error, "Exception in StartTaskEx on " + ex.Message);
            }
        }

        /// <summary>
        /// Try to cancel the internal task if it can be canceled.
        /// For thread-safty, it requires caller to lock on AnalyzerScheduler._stateLock
        /// </summary>
        public void TryCancelTaskExecution()
        {
            try
            {
                if (_cancelTokenSource == null)
                {
                    throw new InvalidOperationException("Cannot cancel the task execution. cancelTokenSource is null.");
                }
                // Cancel on a source already disposed by DoExecute's finally throws
                // ObjectDisposedException, which is logged here rather than raised.
                _cancelTokenSource.Cancel();
            }
            catch (Exception ex)
            {
                _logger.Log(SvcLogger.LogLevel.Error, "Exception in TryCancelTaskExecution on " + ex.Message);
            }
        }

        /// <summary>
        /// Helper method for the internal task to determine if the cancellation is requested.
        /// </summary>
        /// <param name="cancelTokenSource"></param>
        private void ThrowIfCanceled(CancellationTokenSource cancelTokenSource)
        {
            if (cancelTokenSource.IsCancellationRequested)
            {
                HandleCancellationRequest(cancelTokenSource);
            }
        }

        /// <summary>
        /// handle event of cancellation request
        /// </summary>
        /// <param name="cancelTokenSource"></param>
        private void HandleCancellationRequest(CancellationTokenSource cancelTokenSource)
        {
            _logger.Log(SvcLogger.LogLevel.Warning, "Task has been canceled. TaskId: " + this.Id);
            // it will cause Task execution canceled, never reach back.
            // but lead to cancellation exception below.  
            // So removing the task from executing collection by preocess.
            cancelTokenSource.Token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// The actual function executed by the internal task.
        /// This function effectively wraps the Execute method of the derived class.
        /// Users should work with the internal TPL task, i.e. TaskExecution.
        /// </summary>
        /// <param name="options"></param>
        /// <param name="cancelTokenSource"></param>
        public void DoExecute(AnalyzerTaskExecutionOptions options, CancellationTokenSource cancelTokenSource)
        {
            try
            {
                // Checked before logging or waiting so a task cancelled while queued does no work.
                ThrowIfCanceled(cancelTokenSource);

                try
                {
                    _logger.Log(SvcLogger.LogLevel.Debug, "Analyzer task execution started. TaskId: " + this.Id);

                    // Ensure all dependencies have been completed before the execution
                    IEnumerable<Task> dependencies = GetDependencies(_analyzerTask.Dependencies);
                    // Blocks this worker thread until every dependency ends; a faulted or
                    // cancelled dependency makes WaitAll throw, so this task fails too. The token
                    // lets cancellation interrupt the wait.
                    Task.WaitAll(dependencies.ToArray(), cancelTokenSource.Token);
                    
                    ThrowIfCanceled(cancelTokenSource);
                    
                    Stopwatch sw = Stopwatch.StartNew();

                    // Options are attached before Execute so LogAtlMessage works inside it.
                    _analyzerTask.ExecutionOption = options;
                    _analyzerTask.Logger = options.Logger;

                    // Execute runs under invariant culture so number and date formatting doesn't
                    // depend on the machine locale. If Execute throws, the switch back to local
                    // culture is skipped.
                    CultureOpts.SwitchToInvariantCulture();
                    _analyzerTask.Execute(options);
                    CultureOpts.SwitchToLocalCulture();

                    sw.Stop();
                    
                    // A cancellation requested during Execute still marks the task Canceled even
                    // though its work finished, and the completion log is skipped.
                    ThrowIfCanceled(cancelTokenSource);

                    _logger.Log(SvcLogger.LogLevel.Debug, "Analyzer task execution completed. TaskId: " + this.Id + ". Duration: " + sw.ElapsedMilliseconds + " ms");
                }
                catch (Exception ex)
                {
                    // Cancellations are rethrown without an error log, since
                    // HandleCancellationRequest already logged a warning.
                    if (!(ex is OperationCanceledException))
                    {
                        _logger.Log(SvcLogger.LogLevel.Error, string.Format("Task failed. TaskId: {0}\nDetails: {1}", this.Id, ex));
                    }
                    throw;
                }
            }
            finally
            {
                // The source is disposed once the run ends, so later TryCancelTaskExecution calls
                // on this instance fail and are only logged.
                if(cancelTokenSource != null)
                    cancelTokenSource.Dispose();
            }
        }

        #region IDisposable Pattern
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
            }

            disposed = true;
        }

        ~AnalyzerTaskExecution()
        {
            Dispose(false);
        }
        #endregion

    }

}
