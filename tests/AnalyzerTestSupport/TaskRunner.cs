/*
 * Runs one analyzer task the way AnalyzerTaskExecution does right before Execute (assembly
 * version read, ExecutionOption and Logger set), on a collector database and a data folder.
 */
using System;
using System.IO;
using System.Linq;
using AnalyzerTask;
using Intel.SUR.Common;

namespace AnalyzerTestSupport
{
    public static class TaskRunner
    {
        public const string LogFileName = "SURV8_2_log_SurSvc.txt";

        public static AnalyzerTaskExecutionOptions Options(string dbPath, string dataFolder, string systemGuid)
        {
            // The folder is created first because the logger writes its log file there and the
            // task writes its reports there.
            Directory.CreateDirectory(dataFolder);
            return new AnalyzerTaskExecutionOptions
            {
                StartTime = DateTime.Now,
                LastAnalysisTime = DateTime.Now,
                Logger = new SvcLogger(dataFolder, "test", LogFileName),
                SystemGuid = systemGuid,
                CollectorDataLocation = dataFolder,
                UploadDataLocation = dataFolder,
                IdcDatabaseFilename = dbPath
            };
        }

        public static void Execute(AnalyzerTaskBase task, AnalyzerTaskExecutionOptions options)
        {
            task.GetATLAssemblyVersion();
            task.ExecutionOption = options;
            task.Logger = options.Logger;
            // The culture is switched to invariant around Execute so formatting in the reports
            // does not depend on the machine; finally restores the local culture even when the
            // task throws.
            CultureOps.SwitchToInvariantCulture();
            try
            {
                task.Execute(options);
            }
            finally
            {
                CultureOps.SwitchToLocalCulture();
            }
        }

        /// <summary>The lines of the one report file &lt;prefix&gt;_*.V8 in the folder, each split on \x01.</summary>
        public static string[][] ReadReport(string dataFolder, string filePrefix)
        {
            // The length filter keeps only names of the form prefix + "_" + 14 characters + ".V8":
            // for the prefix ABC that is 3 + 1 + 14 + 3 = 21 characters, so longer names with the
            // same prefix are excluded.
            string[] files = Directory.GetFiles(dataFolder, filePrefix + "_*.V8")
                .Where(f => Path.GetFileName(f).Length == filePrefix.Length + 1 + 14 + 3).ToArray();
            // Zero or several matching files throw, with the task's log appended to the message.
            if (files.Length != 1)
            {
                throw new InvalidOperationException(files.Length + " report files " + filePrefix + "_*.V8 in " + dataFolder + "; log:\n" + ReadLog(dataFolder));
            }
            // Each line is split on the \x01 field separator into its columns.
            return File.ReadAllLines(files[0]).Select(l => l.Split('\x0001')).ToArray();
        }

        public static string ReadLog(string dataFolder)
        {
            string log = Path.Combine(dataFolder, LogFileName);
            // A missing log gives an empty string, so the report error message can still be built.
            return File.Exists(log) ? File.ReadAllText(log) : string.Empty;
        }
    }
}
