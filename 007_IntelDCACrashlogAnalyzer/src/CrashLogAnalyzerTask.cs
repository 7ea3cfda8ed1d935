/*
 * Reads timestamped exit codes and console output recorded for the input library named ICL,
 * normalizes each row's console text, adds a hash of it, and writes the table out under a
 * row-header prefix. Execute opens the query engine's connection before querying, rewrites the
 * rows in place, and then logs the table. Any exception is logged, and the engine is disposed in
 * finally whenever it was created.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Intel.SUR.Common;
using AnalyzerTask;
using System.Text.RegularExpressions;

namespace Intel.DCA.CrashlogAnalyzer
{
    public class CrashlogAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "CrashlogAnalyzerTask";

        public CrashlogAnalyzerTask(List<string> dependencies,string paramString = null) : base(ID, dependencies,paramString){}

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            DBQueryEngine dbQueryEngine = null;
            try
            {
                dbQueryEngine = new DBQueryEngine();

                dbQueryEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                // Extract all relevant crashlog information
                string query = @"select strftime('" + CommonHelper.SqlQueryTimestampFormat + @"', c.MEASUREMENT_TIME) as ts, c.PRIVATE_DATA as EXIT_CODE, c.VALUE as CONSOLE_OUTPUT from INPUTS i 
inner join INPUT_LIBRARIES l on i.ID_INPUT_LIBRARY=l.ID_INPUT_LIBRARY and i.SESSION_ID = l.SESSION_ID 
inner join COUNTERS_STRING_TIME_DATA c on i.ID_INPUT=c.ID_INPUT and i.SESSION_ID = c.SESSION_ID 
where l.NAME='ICL';";

                DataTable dt = dbQueryEngine.RetrieveTableData(query);

                // The hash column is added before the loop so that each row can be filled in as it
                // is processed.
                dt.Columns.Add("CONSOLE_OUTPUT_HASH", typeof(System.String));

                foreach (DataRow r in dt.Rows)
                {
                    // Get the console ouput
                    string consoleOutput = Convert.ToString(r["CONSOLE_OUTPUT"]);

                    // Transform the script identifier for uniqueness
                    Regex regex = new Regex(@"[Oo][Ee][Mm]\d+\.[Ii][Nn][Ff]\r\n");
                    // Only the first match is searched for, but Replace then removes every
                    // occurrence of that exact text.
                    Match match = regex.Match(consoleOutput);
                    if (match.Success)
                    {
                        // For example, "oem12.inf\r\nerror" becomes "error", so outputs that
                        // differ only in that numbered name get the same hash.
                        consoleOutput = consoleOutput.Replace(match.Value, "");
                    }

                    // Do some processing to change the new lines
                    consoleOutput = consoleOutput.Replace("\r\n", "|");
                    // "\r\n" must be replaced first, or this step would turn it into "\r|".
                    consoleOutput = consoleOutput.Replace("\n", "|");

                    r["CONSOLE_OUTPUT"] = consoleOutput;
                    // The hash is computed from the normalized text, which has also been written
                    // back to the row.
                    r["CONSOLE_OUTPUT_HASH"] = CommonHelper.GetHash(consoleOutput);
                }

                string prefix = null;
                // The prefix starts as null and is filled through ref.
                dbQueryEngine.GetV8RowHeader(options.SystemGuid, ref prefix, (char)1);

                LogQueryResultsConfig configParams = new LogQueryResultsConfig();
                configParams.Prefix = prefix;
                configParams.DirectoryPath = options.CollectorDataLocation;
                configParams.FilenamePrefix = @"V8_1_CRASHLOG";
                dbQueryEngine.logDataTableResults(configParams, dt);
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so the caller sees no failure.
                options.Logger.Log(SvcLogger.LogLevel.Error, "Exception while running crashlog analyzer task: " + e.ToString());
            }
            finally
            {
                if (dbQueryEngine != null)
                    dbQueryEngine.Dispose();
            }
        }
    }
}
