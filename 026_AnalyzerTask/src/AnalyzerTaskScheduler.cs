using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Intel.DCA.Common;

namespace AnalyzerTask
{
    /// <summary>
    /// Process-wide scheduler that holds registered tasks by id and the executions built from them;
    /// every access to the two dictionaries goes through _lock.
    /// </summary>
    public class AnalyzerTaskScheduler
    {
        // Singleton
        private static readonly AnalyzerTaskScheduler _instance = new AnalyzerTaskScheduler();

        // Logger initializtion
        private SvcLogger _logger = null;

        public SvcLogger Logger
        {
            get
            {
                // Created on first read so a logger set through the setter replaces the default.
                if (_logger == null)
                {
                    _logger = new SvcLogger(System.IO.Directory.GetCurrentDirectory(),
                                            "AnalyzerTaskScheduler", "SURV8_log_SurSvc.txt");
                }
                return _logger;
            }

            set
            {
                // A null assignment is ignored, so the logger can be replaced but not removed.
                if (value != null)
                {
                    _logger = value;
                }
            }
        }

        // Lock object
        private readonly object _lock;

        // Dictionary that has a task id as the key and a task as the value
        private Dictionary<string, AnalyzerTaskBase> _tasks;

        // Dictionary that has a taskId as the key and a task execution object as the value
        private Dictionary<string, AnalyzerTaskExecution> _taskExecutions;

        // A private constructor.
        private AnalyzerTaskScheduler()
        {
            // _taskExecutions is left null until the first ScheduleTasks call, so GetTaskExecution
            // throws before then.
            _tasks = new Dictionary<string, AnalyzerTaskBase>();
            _lock = new Object();
        }

        // The public property to access a singleton instance
        public static AnalyzerTaskScheduler Instance
        {
            get { return _instance; }
        }

        #region Public Method
       
        public int GetNumOfTasks()
        {
            // Read without the lock, so the count can be stale while another thread registers or
            // unregisters.
            return _tasks.Count();
        }

        /// <summary>
        /// Return a analyzer task
        /// </summary>
        /// <param name="id">task id</param>
        /// <returns>a registered analyzer task that has the given id</returns>
        public AnalyzerTaskBase GetTask(string id)
        {
            if (String.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("invalid task id");
            }

            lock (_lock)
            {
                if (_tasks == null)
                {
                    throw new InvalidOperationException("tasks is null");
                }

                // An unknown id is logged and returns null rather than throwing; callers must
                // check for null.
                if (_tasks.ContainsKey(id))
                {
                    return _tasks[id];
                }
                Logger.Log(SvcLogger.LogLevel.ERROR, "Task not found. ID: " + id);
                return null;
            }
        }

        public IEnumerable<AnalyzerTaskBase> GetTasks(IEnumerable<string> ids)
        {
            List<AnalyzerTaskBase> tasks = new List<AnalyzerTaskBase>();

            // A null or empty id list gives an empty list; unknown ids are skipped, but a blank id
            // throws from GetTask.
            if (ids != null && ids.IsAny())
            {
                foreach (var id in ids)
                {
                    var t = GetTask(id);
                    if (t != null)
                    {
                        tasks.Add(t);
                    }
                }
            }
            
            return tasks;
        }

        /// <summary>
        /// Return a task execution object
        /// </summary>
        /// <param name="id">task id</param>
        /// <returns>an executable task associated with the given task id</returns>
        public AnalyzerTaskExecution GetTaskExecution(string id)
        {
            if (String.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("invalid task id");
            }

            AnalyzerTaskExecution te;

            lock (_lock)
            {
                if (_taskExecutions == null)
                {
                    throw new InvalidOperationException("taskExecutions is null");
                }

                // The indexer throws KeyNotFoundException for an id that was not scheduled; it
                // does not return null.
                te = _taskExecutions[id];
                
            }

            return te;
            
        }
        
        /// <summary>
        /// Task registration method 
        /// </summary>
        /// <param name="task">a task to register</param>
        /// <returns>task id</returns>
        public string RegisterTask(AnalyzerTaskBase task)
        {
            string taskId = null;

            // Verify the parameter first before locking the resource
            try
            {
                // A null task or blank id is logged and reported as a null return instead of
                // propagating.
                if (task == null || String.IsNullOrWhiteSpace(task.Id))
                {
                    throw new ArgumentException("invalid task");
                }
            }
            catch (Exception ex)
            {
                Logger.Log(SvcLogger.LogLevel.ERROR, "Exception in RegisterTask with " + ex.Message);
                return taskId;
            }

            try
            {
                // Read before taking the lock so the task's own work does not run while the
                // scheduler is locked.
                string version = task.GetATLAssemblyVersion().ToString();
                lock (_lock)
                {
                    if (_tasks.ContainsKey(task.Id))
                    {
                        // Registering the same instance twice only logs and then stores it again;
                        // a different instance with the same id throws and returns null.
                        if (_tasks[task.Id] == task)
                        {
                            Logger.Log(SvcLogger.LogLevel.ERROR, "Task is already registered.  Ignoring the second registration.  TaskId: " + task.Id);
                        }
                        else
                        {
                            throw new ArgumentException("Cannot register a task with the same id. TaskId: " + task.Id);
                        }
                    }

                    // a task cannot depend on itself
                    if (task.Dependencies.Contains(task.Id))
                    {
                        throw new ArgumentException("a task cannot depend on itself. TaskId: " + task.Id);
                    }

                    // Dependencies are not checked for existence at registration, so tasks can be
                    // registered in any order.
                    _tasks[task.Id] = task;
                    Logger.Log(SvcLogger.LogLevel.DEBUG, "RegisterTask completed. TaskId: " + task.Id);
                    return task.Id;
                }
            }
            catch (Exception ex)
            {
                taskId = null;
                Logger.Log(SvcLogger.LogLevel.ERROR, "Exception in RegisterTask with task " +  task.Id + " " + ex.Message);
            }
            return taskId;
        }

        /// <summary>
        /// Task unregistration method by id
        /// </summary>
        /// <param name="id">a task id to unregister</param>
        public void UnregisterTaskById(string id)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(id))
                    return;
                lock (_lock)
                {
                    if (_tasks != null)
                        _tasks.Remove(id);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(SvcLogger.LogLevel.ERROR, "Exception in UnregisterTaskById with task " + id + " " + ex.Message);
            }
        }
        

        /// <summary>
        /// Task unregistration method
        /// </summary>
        /// <param name="task">a task to unregister</param>
        public void UnregisterTask(AnalyzerTaskBase task, bool unregisterDependencies=false)
        {
            if (task == null) return;

            if (unregisterDependencies)
            {
                // Only direct dependencies are removed, one level deep, since each is unregistered
                // with false.
                IEnumerable<AnalyzerTaskBase> tasks = GetTasks(task.Dependencies);
                foreach (var t in tasks)
                {
                    this.UnregisterTask(t, false);
                }
            }

            // Removing a missing id is a no-op, so repeated unregistration is harmless.
            this.UnregisterTaskById(task.Id);
        }

        #endregion

        public void UnregisterAllTasks()
        {
            // Clears registrations only; executions already scheduled stay in _taskExecutions
            // until ClearAllTaskExecutions or the next ScheduleTasks.
            lock (_lock)
            {
                if (_tasks != null)
                    _tasks.Clear();
            }
        }

        #region Task Execution 

        public void ClearAllTaskExecutions()
        {
            lock (_lock)
            {
                if (_taskExecutions != null)
                {
                    foreach (var te in _taskExecutions.Values)
                    {
                        // Each execution is disposed before the dictionary is cleared so nothing
                        // is dropped while still holding resources.
                        te.Dispose();
                    }
                    _taskExecutions.Clear();
                }
            }
        }
        
        /// <summary>
        /// Find the list of leaf tasks
        /// </summary>
        /// <returns>a list of leaf tasks w/o any dependent task</returns>
        private List<AnalyzerTaskBase> GetLeafTasks()
        {
            if (_tasks == null) return null;

            // Throws UnresolvedTasksException before counting, so the lookups below always find a
            // registered task.
            VerifyUnresolvedDependencies();

            HashSet<string> dependencies = new HashSet<string>();
            lock (_lock)
            {
                // Every id that some task depends on; tasks that are nobody's dependency are the
                // leaves.
                foreach (var t in _tasks.Values)
                {
                    foreach (var d in t.Dependencies)
                    {
                        dependencies.Add(d);
                    }
                }

                return _tasks.Values.Where(t => !dependencies.Contains(t.Id)).ToList();
            }

        }

        /// <summary>
        /// Find the list of root tasks
        /// </summary>
        /// <returns>a list of root tasks on which all tasks depend</returns>
        private List<AnalyzerTaskBase> GetRootTasks()
        {
            if (_tasks == null) return null;

            VerifyUnresolvedDependencies();

            // Tasks with no dependencies, which can start immediately.
            return _tasks.Values.Where(t => t.Dependencies == null || t.Dependencies.Count() == 0).ToList();
        }
        
        /// <summary>
        /// Schedules all registered tasks
        /// </summary>
        /// <param name="options">task execution options</param>
        public void ScheduleTasks(AnalyzerTaskExecutionOptions options)
        {
            try
            {
                // Old executions are disposed before new ones are built, so each call restarts the
                // whole set.
                this.ClearAllTaskExecutions();

                lock (_lock)
                {
                    if (_taskExecutions == null)
                        _taskExecutions = new Dictionary<string, AnalyzerTaskExecution>();

                    foreach (var t in _tasks.Values)
                    {
                        try
                        {
                            // A failure for one task is logged and that task is skipped; the rest
                            // still get executions.
                            _taskExecutions.Add(t.Id, new AnalyzerTaskExecution(t, options));
                        }
                        catch (Exception e)
                        {
                            Logger.Log(SvcLogger.LogLevel.ERROR, "Cannot add the task " + t.Id + " execution due to exception on " + e.Message);
                        }
                    }

                    // All executions are created before any is started, so each can find its
                    // dependencies' executions through GetTaskExecution.
                    foreach (var te in _taskExecutions.Values)
                    {
                        try
                        {
                            te.StartTaskEx();
                        }
                        catch (Exception e)
                        {
                            Logger.Log(SvcLogger.LogLevel.ERROR, "Cannot start the task execution " + te.Id + " due to exception on " + e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.FATAL, "Exception in on ScheduleTasks on " + e.Message);
            }    
        }

        /// <summary>
        /// Wait for all tasks to be completed
        /// </summary>
        /// <param name="millisecondstimeout">timeout value in millisecond</param>
        public void WaitAllTasks(int millisecondstimeout)
        {
            try
            {
                //wait for all the task executions to be completed before returning.
                Task[] tasks;
                lock (_lock)
                {
                    tasks = _taskExecutions.Values.Select(t => t.TaskExecution).ToArray();
                }
                // Waits up to millisecondstimeout. If ScheduleTasks never ran, the null dictionary
                // throws and the exception is logged.
                Task.WaitAll(tasks, millisecondstimeout);
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.FATAL, "Cannot wait for all the tasks to be completed due to exception on " + e.Message);
            }
        }

        /// <summary>
        /// Cancels a task execution by id
        /// </summary>
        /// <param name="id">id of an executiable task</param>
        public void CancelTaskExecution(string id)
        {
            if (String.IsNullOrWhiteSpace(id))
                return;

            try
            {
                lock (_lock)
                {
                    if (_taskExecutions == null)
                        return;
                    // An unknown id or an unscheduled scheduler is silently ignored.
                    if (_taskExecutions.Keys.Contains(id))
                    {
                        _taskExecutions[id].TryCancelTaskExecution();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.FATAL, "Exception in CancelTaskExecution with task " + id + " on " + e.Message);
            }
        }

        #endregion 

        #region Dependency Verification
        /// <summary>
        /// Verifies circular dependency and unresolved dependencies
        /// </summary>
        /// <returns>true if the verification is OK, and otherwise false.</returns>
        public bool VerifySchedule()
        {
            bool retVal = true;

            // With no task dictionary, the schedule counts as valid.
            if (_tasks == null) return retVal;

            try
            {
                VerifyUnresolvedDependencies();
                // Runs after the unresolved check so the cycle walk never meets a missing task.
                VerifyCircularDependencies();
            }
            catch (Exception e)
            {
                retVal = false;
                Logger.Log(SvcLogger.LogLevel.FATAL, "Exception in VerifySchedule on " + e.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Searches and throws an exception for unresolved dependencies
        /// </summary>
        private void VerifyUnresolvedDependencies()
        {
            if (_tasks == null) return;

            lock (_lock)
            {
                var dependantTaskIds = _tasks.Values
                                            .SelectMany(t => t.Dependencies, (t, d) => d)
                                            .Distinct();

                IReadOnlyCollection<string> taskIds = _tasks.Keys;
                // Any dependency id that is not a registered task, e.g. A depends on {B, C} with
                // only A and B registered gives {C}.
                var unresolvedTasks = dependantTaskIds.Except(taskIds);

                if (unresolvedTasks != null && unresolvedTasks.Count() != 0)
                {
                    throw new UnresolvedTasksException(unresolvedTasks);
                }
            }
        }
        
        /// <summary>
        /// Searches and throws an exception for circular dependencies
        /// </summary>
        private void VerifyCircularDependencies()
        {
            if (_tasks == null) return;

            List<AnalyzerTaskBase> leafTasks;
            lock (_lock)
            {
                // Walks start only from the tasks GetLeafTasks returns; a cycle reachable only
                // from tasks it leaves out is not visited.
                leafTasks = GetLeafTasks();
                foreach (var lt in leafTasks)
                {
                    ThrowIfThereIsCycle(lt, new HashSet<string>());
                }
            }
        }

        /// <summary>
        /// A recursive method to find any cycle while moving up
        /// </summary>
        /// <param name="task">the starting task to verify</param>
        /// <param name="visited">a container of visited tasks</param>
        private void ThrowIfThereIsCycle(AnalyzerTaskBase task, HashSet<string> visited)
        {
            if (task == null || task.Dependencies == null || task.Dependencies.Count() == 0)
                return;

            if (visited == null)
                throw new ArgumentNullException("visited", "visited should be provided.");

            // Seeing an id already on the current path means the walk returned to it, which is a
            // cycle.
            if (visited.Contains(task.Id))
                throw new CircularDependencyException(task.Id);

            visited.Add(task.Id);

            var depentantTasks = task.Dependencies.Select(id => GetTask(id));
            foreach (var t in depentantTasks)
            {
                // Each branch gets its own copy of the path, so a dependency shared by two
                // branches (a diamond) is not taken for a cycle.
                HashSet<string> newVisited = new HashSet<string>(visited);
                ThrowIfThereIsCycle(t, newVisited);
            }
        }

        #endregion

        #region Debug

        /// <summary>
        /// Collects the task and, recursively, every task that depends on it; the set also stops
        /// revisits, so cycles end. decendants must not be null.
        /// </summary>
        public HashSet<AnalyzerTaskBase> GetDedendants(AnalyzerTaskBase task, HashSet<AnalyzerTaskBase> decendants)
        {
            if (task == null)
            {
                return decendants;
            }

            if (decendants.Contains(task))
            {
                return decendants;
            }

            decendants.Add(task);

            var subTask = _tasks.Where(t => t.Value.Dependencies.Contains(task.Id))
                                .Select(t => t.Value).Distinct();
            foreach (var t in subTask)
            {
                GetDedendants(t, decendants);
            }

            return decendants;

        }

        #endregion
    }
}
