/*
 * Defines the contract every analyzer task follows: a name, the names of tasks that must finish
 * first, an optional parameter string and an Execute method that the executor calls. The executor
 * sets ExecutionOption and Logger on the task just before Execute, and LogAtlMessage depends on
 * that. The static helpers validate a result DataTable and write it through DBQueryEngine as a
 * file headed by the system row header. They also log status records as separator-joined fields
 * tagged _ETLFORMAT_.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading.Tasks;
using Intel.SUR.Common;
using System.IO.Compression;

namespace AnalyzerTask
{
   /// <summary>
   /// Base class for Analyzer Tasks.
   /// </summary>
   /// <remarks>
   /// All analyzer tasks should derive from this class.
   /// </remarks>
	public abstract class AnalyzerTaskBase
	{
		/// <summary>
		/// Gets or sets the list of dependency's task IDs that need to be run before this task runs.
		/// </summary>
        public List<string> Dependencies { get; internal set; }

		/// <summary>
		/// Gets an Id (i.e., name) that may be used to identify this task instance.
		/// </summary>
		/// <remarks>
		/// The Id property returns a <see cref="System.String"/> value representing the name of the task.
		/// </remarks>
        public string Id { get; private set; }
        public string ParamString { get; private set; }

        public SvcLogger Logger { get; set; }
        public AnalyzerTaskExecutionOptions ExecutionOption { get; set; }
		

        /// <summary>
        /// Protected AnalyzerTaskBase constructor method.
		/// Should be called only by a class derived from AnalyzerTaskBase.
		/// <param name="id">
		/// The string name of the task.
		/// </param>
		/// <param name="dependencies">
		/// A List type containing string values of task dependencies for this task.
		/// </param>
        /// </summary>
        protected AnalyzerTaskBase(string id, List<string> dependencies, string paramString = null)
        {
            Id = id;
            // A null list becomes an empty one, so the executor can loop over dependencies without
            // a null check. An empty list means the task waits for no others.
            Dependencies = dependencies ?? new List<string>();
            ParamString = paramString;
        }

        /// <summary>
		/// Public abstract Execute method to be implemented by a derived class.
        /// This method is called by the Analyzer Task Execution during run time.
		/// <param name="options">
		/// An AnalyzerTaskExecutionOptions object specifying options to run the task.
		/// </param>
        /// </summary>
        public abstract void Execute(AnalyzerTaskExecutionOptions options);

        /// <summary>
        /// Logs an ATL status message to ETL using a category flag of "_ETLFORMAT_" for DCLSync.exe parsing.
		/// <param name="logLevel">
		/// The severity of the message to be logged.
		/// </param>
		/// <param name="errCode">
		/// The type of message to be logged.
		/// </param>
		/// <param name="msgText">
		/// The actual logged message text.
		/// </param>
		/// <param name="outputFile">
		///	(optional) specifies the output file name of the ATL complete.
		/// </param>
        /// </summary>
        public void LogAtlMessage(SvcLogger.LogLevel logLevel, SvcLogger.AtlErrorCodes errCode, string msgText, string outputFile = "")
        {
			// Does nothing until the executor has set ExecutionOption. It logs through the
			// options' logger, not through the Logger property.
			if(ExecutionOption != null)
			{
				Log(logLevel, 
					errCode, 
					msgText, 
					GetATLAssemblyVersion().ToString(), 
					Id, 
					ExecutionOption.SystemGuid.ToString(),
					ExecutionOption.Logger,
					outputFile);
			}
        }

        /// <summary>
        /// As above, through the given options instead of ExecutionOption (017 calls it so).
        /// </summary>
        public void LogAtlMessage(SvcLogger.LogLevel logLevel, SvcLogger.AtlErrorCodes errCode, string msgText, string outputFile, AnalyzerTaskExecutionOptions options)
        {
            if (options != null)
            {
                Log(logLevel, errCode, msgText, GetATLAssemblyVersion().ToString(), Id, options.SystemGuid, options.Logger, outputFile);
            }
        }

        public static void Log(SvcLogger.LogLevel logLevel, SvcLogger.AtlErrorCodes errCode, string msgText, string atlAssemblyVersion, string atlId, string systemGuid, SvcLogger logger, string outputFile = "")
        {
            // Builds seven fields joined by the \x0001 character: tag, system GUID, version, task
            // id, error code name, message and output file. With the default empty outputFile, the
            // record ends in a separator.
            char separator = '\x0001';
            StringBuilder sb = new StringBuilder();

            sb.Append("[_ETLFORMAT_]").Append(separator);
            sb.Append(systemGuid).Append(separator);
            sb.Append(atlAssemblyVersion).Append(separator);
            sb.Append(atlId).Append(separator);
            sb.Append(errCode.ToString()).Append(separator);
            // Only the message text has user profile strings removed; the other fields are written
            // as given.
            sb.Append(CommonHelper.RemoveUserProfileStrings(msgText)).Append(separator);
            sb.Append(outputFile);

            string message = sb.ToString();
            logger.Log(logLevel, message);
        }

		/// <summary>
        /// Optional helper function to perform logging and error checking of ATL Generated Datatable Output.
		/// <param name="table">
		/// The DataTable object to be logged.
		/// </param>
		/// <param name="atlAssemblyVersion">
		/// A string containing the ATL assembly version.
		/// </param>
		/// <param name="atlId">
		/// A string containing the task ID.
		/// </param>
		/// <param name="systemGuid">
		/// A string containing the system GUID.
		/// </param>
		/// <param name="logger">
		/// An SvcLogger object to be used for logging.
		/// </param>
		/// <param name="db">
		/// A DBQueryEngine object to use for logging the data.
		/// </param>
		/// <param name="filePrefix">
		/// A string containing the output filename prefix, not including the GUID.
		/// </param>
		/// <param name="outputFilePath">
		/// A string containing the full output file path, including GUID and file name prefix.
		/// </param>
		/// <param name="noDataIsError">
		/// (optional) A bool value indicating how to handle empty file.  Default is true.
		/// </param>
        /// </summary>
        public static void GenerateATLOutput(DataTable table, string atlAssemblyVersion, string atlId, string systemGuid, SvcLogger logger, DBQueryEngine db, string filePrefix, string outputFilePath, bool noDataIsError = true)
        {
            // Nothing is written for a null or empty table, and DataTableIsValid has already
            // logged the reason.
            if (DataTableIsValid(table, atlAssemblyVersion, atlId, systemGuid, logger, noDataIsError))
            {
                LogQueryResultsConfig config = new LogQueryResultsConfig();

                //First line of the CSV is the standard ATL header using the collector system GUID
                string rowHeader = null;
                // GetV8RowHeader fills rowHeader by reference, and the result becomes
                // config.Prefix.
                db.GetV8RowHeader(systemGuid, ref rowHeader);
                config.Prefix = rowHeader;
                // outputFilePath is handed over as the directory path, with filePrefix as the file
                // name prefix.
                config.DirectoryPath = outputFilePath;
                config.FilenamePrefix = filePrefix;

                bool writeStatus = db.logDataTableResults(config, table);
                if (!writeStatus)
                {
                    // A failed write is reported with filePrefix in the output file field of the
                    // record.
                    Log(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.OTHER_ERR, "Data was generated but could not be logged into file.", atlAssemblyVersion, atlId, systemGuid, logger, filePrefix);
                }
            }
        }


		/// <summary>
        /// Optional helper function to perform error checking on ATL Generated Datatable.
		/// <param name="table">
		/// The DataTable object to be logged.
		/// </param>
		/// <param name="atlAssemblyVersion">
		/// A string containing the ATL assembly version.
		/// </param>
		/// <param name="atlId">
		/// A string containing the task ID.
		/// </param>
		/// <param name="systemGuid">
		/// A string containing the system GUID.
		/// </param>
		/// <param name="logger">
		/// An SvcLogger object to be used for logging.
		/// </param>
		/// <param name="noDataIsError">
		/// (optional) A bool value indicating how to handle empty file.  Default is true.
		/// </param>
        /// </summary>
        public static bool DataTableIsValid(DataTable table, string atlAssemblyVersion, string atlId, string systemGuid, SvcLogger logger, bool noDataIsError = true)
        {
            // A null table is treated as a failed query and is always logged at Error level.
            if (table == null)
            {
                Log(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.DATABASE_QUERY_ERR, "Error while running query to generate data.", atlAssemblyVersion, atlId, systemGuid, logger);
                return false;
            }
            else if (table.Rows.Count == 0)
            {
                // An empty table is logged at Error or Debug depending on noDataIsError. It
                // returns false either way, so no empty output is written.
                SvcLogger.LogLevel logLevel = noDataIsError ? SvcLogger.LogLevel.Error : SvcLogger.LogLevel.Debug;
                Log(logLevel, SvcLogger.AtlErrorCodes.NO_COLLECTION, "Query returned with 0 rows to report.", atlAssemblyVersion, atlId, systemGuid, logger);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each call reads the version of the assembly that holds the concrete task type and caches
        /// it in AssemblyVersion. LogAtlMessage calls this on every message, and a derived class
        /// may override it.
        /// </summary>
        public virtual Version GetATLAssemblyVersion()
        {
            AssemblyVersion = GetType().Assembly.GetName().Version;
            return AssemblyVersion;
        }

        /// <summary>
        /// Stays null until GetATLAssemblyVersion has run at least once, unless a derived class
        /// sets it.
        /// </summary>
        public Version AssemblyVersion { get; protected set; }
    }
}
