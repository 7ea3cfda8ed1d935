/*
 * The service's log file. Each Log call appends one timestamped line to <folder>\<fileName>;
 * a lock keeps lines whole when the analyzer worker threads log at once. LogLevel carries every
 * spelling the tasks use (aliases share a value). AtlErrorCodes are the status codes whose names
 * AnalyzerTaskBase.Log writes into the status records, so each has its own value.
 */
using System;
using System.Globalization;
using System.IO;

namespace Intel.SUR.Common
{
    public class SvcLogger
    {
        public enum LogLevel
        {
            Debug = 0,
            DEBUG = Debug,

            Info = 1,
            info = Info,
            Information = Info,

            Warning = 2,
            Warn = Warning,
            warning = Warning,

            Error = 3,
            ERROR = Error,
            ERR = Error,
            error = Error,
            LOGLEVEL_ERROR = Error,
            SVCLOG_ERROR = Error,

            Severe = 4
        }

        public enum AtlErrorCodes
        {
            ATL_ERROR_NONE = 0,
            Unknown,
            OTHER_ERR,
            NO_COLLECTION,
            NO_EVENTS_FOUND,
            DATABASE_QUERY_ERR,
            EXECUTEQUERY_FAILED,
            SOURCE_LOGS_READ_ERR,
            TASK_EXE_FAILED,
            ATL_ERROR_DATA_INVALID,
            ATL_ERROR_DEPEND_FAILURE,
            ATLERR_ANALYZER_RUNTIME,
            ERR_EXCEPTION_IN_ANALYZER,
            ExceptionRelatedToAn_aTask,
            UnhandledException,
            OperationFailed,
            InvalidData,
            Data,
            DataFileError,
            InfoFile,
            AtlAssistantNoData,
            AtlDevInFail,
            PROCESS_ANALYZER
        }

        private static readonly object _fileLock = new object();

        public string LogFilePath { get; private set; }
        public string Component { get; private set; }

        public SvcLogger(string folder, string component, string fileName)
        {
            Component = component;
            LogFilePath = Path.Combine(folder ?? string.Empty, fileName);
        }

        public void Log(LogLevel level, string message)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] [{3}] {4}",
                DateTime.Now, LevelName(level), Component, Environment.CurrentManagedThreadId, message);
            try
            {
                lock (_fileLock)
                {
                    string dir = Path.GetDirectoryName(LogFilePath);
                    if (!string.IsNullOrEmpty(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    File.AppendAllText(LogFilePath, line + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // Logging never takes a caller down.
            }
        }

        private static string LevelName(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug: return "DEBUG";
                case LogLevel.Info: return "INFO";
                case LogLevel.Warning: return "WARNING";
                case LogLevel.Error: return "ERROR";
                default: return "SEVERE";
            }
        }
    }
}
