/*
 * Exceptions thrown by the scheduler's dependency checks; VerifySchedule catches either one, logs
 * its message and returns false.
 */
using System;
using System.Collections.Generic;

namespace AnalyzerTask
{
    public class UnresolvedTasksException : ApplicationException
    {
        /// <summary>
        /// Joins the missing ids with ", ", so ids a and b read "a, b".
        /// </summary>
        public UnresolvedTasksException(IEnumerable<string> unresolvedTasks)
            : base("Cannot resolve the following tasks as dependencies: " + String.Join(", ", unresolvedTasks) + ".")
        {
        }
    }

    public class CircularDependencyException : ApplicationException
    {
        public CircularDependencyException(string taskId)
            : base("Cycle has been detected for a task: " + taskId + ".")
        {
        }
    }
}
