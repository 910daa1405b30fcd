using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AnalyzerTask;
using Intel.DCA.Common;
using Intel.DCA.Config;
using Intel.DCA.DBAccessLayer;
using Microsoft.Win32;

namespace LTTaskHost
{
    /// <summary>
    /// Runs the analyzer tasks once over the collector database:
    ///   LTTaskHost.exe collector-database [last-analysis-time]
    /// The tasks are the lines of AnalyzerTasks.txt beside the program
    /// ("task class, assembly | ids of the tasks it waits for | parameter string").
    /// </summary>
    public static class Program
    {
        private const string TaskListFileName = "AnalyzerTasks.txt";

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: LTTaskHost.exe collector-database [last-analysis-time]");
                return 1;
            }

            AnalyzerTaskExecutionOptions options = new AnalyzerTaskExecutionOptions
            {
                StartTime = DateTime.Now,
                LastAnalysisTime = (args.Length > 1) ? DateTime.Parse(args[1], CultureInfo.InvariantCulture) : DateTime.MinValue,
                SystemGuid = ReadSystemGuid(),
                IdcDatabaseFilename = Path.GetFullPath(args[0]),
                CollectorDataLocation = LocalPath(Folders.DefaultDataPathStr),
                CollectorUserDataLocation = LocalPath(Folders.DefaultDataUserLogStr),
                UploadDataLocation = LocalPath(Folders.DefaultUploadFolderStr),
                CollectorInstallLocation = LocalPath(Folders.DefaultInstallPathStr)
            };
            Directory.CreateDirectory(options.CollectorDataLocation);
            // The tasks create their work databases (*.atldb) anew on every run.
            foreach (string workDatabase in Directory.GetFiles(options.CollectorDataLocation, "*.atldb"))
            {
                File.Delete(workDatabase);
            }

            AnalyzerTaskScheduler scheduler = AnalyzerTaskScheduler.Instance;
            options.Logger = new SvcLogger(options.CollectorDataLocation, "AnalyzerTaskScheduler", "SURV8_log_SurSvc.txt");
            scheduler.Logger = options.Logger;
            // The database access layer (002) gives its tasks the database, GUID, output folder and logger of these options.
            DCADBHelper.Options = options;

            foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TaskListFileName)))
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                try
                {
                    string[] fields = line.Split(new[] { '|' }, 3);
                    List<string> dependencies = fields[1].Split(',').Select(d => d.Trim()).Where(d => d.Length > 0).ToList();
                    string paramString = (fields.Length > 2 && fields[2].Trim().Length > 0) ? fields[2].Trim() : null;
                    Type type = Type.GetType(fields[0].Trim(), true);
                    scheduler.RegisterTask((AnalyzerTaskBase)Activator.CreateInstance(type, dependencies, paramString));
                }
                catch (Exception e)
                {
                    options.Logger.Log(SvcLogger.LogLevel.ERROR, "Cannot create the task of line <" + line + ">: " + e.Message);
                }
            }

            if (!scheduler.VerifySchedule())
            {
                return 1;
            }
            scheduler.ScheduleTasks(options);
            scheduler.WaitAllTasks(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// The machine GUID that the consent tool keeps under SOFTWARE\Intel\SUR, or "" without one.
        /// </summary>
        private static string ReadSystemGuid()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryBase.DEFAULT_SUR_REGISTRY))
            {
                return (key == null) ? "" : (key.GetValue("GUID") as string ?? "");
            }
        }

        /// <summary>
        /// The Windows folder paths of Intel.DCA.Config with this system's separator, since SQLite opens
        /// the task databases by these paths itself.
        /// </summary>
        private static string LocalPath(string path)
        {
            return Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}
