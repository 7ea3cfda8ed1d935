/*
 * Pulls ACPI PHAT values from the session database, one row per session that has a collection
 * timestamp, and writes them to a file in the collector data location, prefixed with the system's
 * V8 header. Execute opens a DBQueryEngine on the database and fetches the header first, stopping
 * with a severe log if none comes back. Otherwise it hands the query and output settings to
 * LogQueryResults. Exceptions are logged rather than rethrown, and the engine is disposed once it
 * has been created.
 */
using System;
using System.Collections.Generic;
using AnalyzerTask;
using Intel.SUR.Common;

namespace Intel.DCA.PhatAnalyzer
{
    /// <summary>
    /// PHAT log analyzer task. Runs a query against the session database to extract ACPI PHAT data if present 
    /// and saves the results, along with the V8 header, in a file in the collector data location.
    /// </summary>
    public class PhatAnalyzerTask : AnalyzerTask.AnalyzerTaskBase
    {
        /// <summary>
        /// Task identifier that the constructor always passes to the base class.
        /// </summary>
        public const string ID = "PhatAnalyzerTask";

        /// <summary>
        /// Forwards the dependency list and the optional parameter string to the base class under
        /// the fixed ID.
        /// </summary>
        public PhatAnalyzerTask(List<string> dependencies, string paramString = null) :
            base(ID, dependencies, paramString)
        {
        }

        public override void Execute(AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {
            
            // Declared outside the try so the finally block can dispose it even when
            // InitDBConnection throws.
            DBQueryEngine engine = null;
            try
            {
                engine = new DBQueryEngine();
                engine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                // Unions the numeric and string counter tables, each joined to INPUTS on both
                // input ID and session ID, then groups by SESSION_ID and uses max over CASE to
                // turn the four PHAT descriptions into columns. A description absent from a
                // session yields 0 or ''. The outer filter drops sessions without a collection
                // timestamp: a session with only hash and filename rows gets timestamp 0 and is
                // excluded.
                string phatQuery = @"select * from
                            (
                                select 
	                                max(case when INPUT_DESCRIPTION = 'HW:FW:ACPI:PHAT_COLLTIMESTAMP::' then value else 0 end) as timestamp,
	                                max(case when INPUT_DESCRIPTION = 'HW:FW:ACPI:PHAT_BOOTTIMESTAMP::' then value else 0 end) as boot_timestamp,
	                                max(case when INPUT_DESCRIPTION = 'HW:FW:ACPI:PHAT_HASH::' then value else '' end) as hash,
	                                max(case when INPUT_DESCRIPTION = 'HW:FW:ACPI:PHAT_FILENAME::' then value else '' end) as file_name
                                from
                                (
	                                select 
		                                INPUT_DESCRIPTION,
		                                VALUE,
                                        SESSION_ID
	                                from 
	                                (
		                                select 
			                                b.INPUT_DESCRIPTION,
			                                a.VALUE,
                                            a.SESSION_ID
		                                from 
			                                COUNTERS_ULL_TIME_DATA as a 
		                                inner join 
			                                INPUTS as b
		                                on 
			                                a.ID_INPUT = b. ID_INPUT 
		                                and 
		                                	a.SESSION_ID = b.SESSION_ID
		
		                                union all 
		
		                                select 
			                                b.INPUT_DESCRIPTION,
			                                a.VALUE,
                                            a.SESSION_ID
		                                from 
			                                COUNTERS_STRING_TIME_DATA as a 
		                                inner join 
			                                INPUTS as b
		                                on 
			                                a.ID_INPUT = b. ID_INPUT 
		                                and 
		                                	a.SESSION_ID = b.SESSION_ID
	                                )
                                )
                                group by 
	                                SESSION_ID
                            )
                            where timestamp <> 0;";

                //Get V8 header
                string v8Header = null;
                // The header is looked up by SystemGuid before the query runs, so no output file
                // is written when the header is missing.
                engine.GetV8RowHeader(options.SystemGuid, out v8Header);
                if(v8Header == null)
                {
                    options.Logger.Log(SvcLogger.LogLevel.Severe, "PHAT: Empty/Null V8Header");
                    return;
                }
                // The V8 header becomes the output prefix, and output file names begin with
                // "V8_1_PHAT".
                LogQueryResultsConfig QueryConfig = new LogQueryResultsConfig();
                QueryConfig.Prefix = v8Header;
                QueryConfig.DirectoryPath = options.CollectorDataLocation;
                QueryConfig.FilenamePrefix = "V8_1_PHAT";
                QueryConfig.Query = phatQuery;

                engine.LogQueryResults(QueryConfig);
            }
            catch (Exception e)
            {
                // Logs the full exception text and swallows it, so a database failure does not
                // propagate to the caller.
                options.Logger.Log(SvcLogger.LogLevel.Severe, "Exception while running PHAT analyzer task: " + e.ToString());
            }
            finally
            {
                // The engine is null if its constructor threw, so there is nothing to dispose.
                if (engine != null)
                    engine.Dispose();
            }
        }
    }
}
