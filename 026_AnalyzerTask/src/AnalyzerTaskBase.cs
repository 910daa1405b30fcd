using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Intel.DCA.Common;

namespace AnalyzerTask
{
    /// <summary>
    /// AnalyzerTaskBase
    /// </summary>
    public abstract class AnalyzerTaskBase
    {
        /// <summary>
        /// Dependencies - list of ids of all the tasks that this task depends on.
        /// </summary>
        public List<string> Dependencies { get; internal set; }

        /// <summary>
        /// Id - unique ID of the task, must be always provided by a derived class.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// ParamString - passed as parameter to task
        /// </summary>
        public string ParamString { get; private set; }

        /// <summary>
        /// Constructor - must be called from a derived class constructor
        /// </summary>
        /// <param name="id">Unique ID of the task</param>
        /// <param name="dependencies">List of other tasks this task depends on</param>
        /// <param name="paramString">Parameter passed with signature</param>
        protected AnalyzerTaskBase(string id, List<string> dependencies, string paramString = null)
        {
            this.Id = id;
            // A null list becomes empty, so later code can loop over Dependencies without a null
            // check and a task with no dependencies waits on nothing.
            this.Dependencies = dependencies ?? new List<string>();
            this.ParamString = paramString;
        }

        /// <summary>
        /// Logger - the logger this task has been assigned upon execution
        /// </summary>
        public SvcLogger Logger { get; set; }


        /// <summary>
        /// ExecutionOption - the options this task has been assigned to run with
        /// </summary>
        public AnalyzerTaskExecutionOptions ExecutionOption { get; set; }

                
        /// <summary>
        /// Logs a message in an ATL structure.
        /// In order to achieve optimal processing speed, the message in the structure is merely made from all fields of the structure,
        /// separated by the non-privileged characters \x01.
        /// Note the entities matching the non-privileged characters should never be allowed in any of the fields -- the responsibility for this lies with the caller.
        /// </summary>
        /// <param name="logLevel">Log severity</param>
        /// <param name="errCode">ATL error code</param>
        /// <param name="msgText">Human-readable error description</param>
        /// <param name="outputFile">Define for ATLEntry and the output file</param>
        public void LogAtlMessage(SvcLogger.LogLevel logLevel, SvcLogger.AtlErrorCodes errCode, string msgText, string outputFile="")
        {
            // Without options (before DoExecute assigns them) the message is silently dropped
            // rather than throwing.
            if (ExecutionOption != null)
            {
                const char VALUES_SEPARATOR = '\x01';
                StringBuilder buf = new StringBuilder();
                // Field order is fixed: marker, system GUID, assembly version, task id, error
                // code, text, output file. Readers split on the separator, so reordering breaks
                // them.
                buf.Append("[_ETLFORMAT_]").Append(VALUES_SEPARATOR);
                buf.Append(ExecutionOption.SystemGuid.ToString()).Append(VALUES_SEPARATOR);
                buf.Append(GetATLAssemblyVersion().ToString()).Append(VALUES_SEPARATOR);

                buf.Append(this.Id).Append(VALUES_SEPARATOR);
                buf.Append(errCode.ToString()).Append(VALUES_SEPARATOR);
                buf.Append(msgText).Append(VALUES_SEPARATOR);

                // The last field has no trailing separator, so a message always has exactly six
                // separators and seven fields, even when outputFile is empty.
                buf.Append(outputFile);

                string atlString = buf.ToString();

                // This goes through the options' logger, not the Logger property, so it works even
                // if Logger was never set.
                ExecutionOption.Logger.Log(logLevel, atlString);
            }
        }

        /// <summary>
        /// Also caches the version in AssemblyVersion on every call; the version read is that of
        /// the derived task's assembly, not this one.
        /// </summary>
        public virtual System.Version GetATLAssemblyVersion()
        {
            AssemblyVersion = GetType().Assembly.GetName().Version;
            return AssemblyVersion;
        }
        public System.Version AssemblyVersion { get; protected set; }

        public abstract void Execute(AnalyzerTaskExecutionOptions options);

    } // AnalyzerTaskBase
  
} // namespace AnalyzerTask
