/*
 * Reads firmware counter values from the collector's CSME.atldb SQLite file and writes them out as
 * one row per measurement time. Execute opens the database through a query engine and attaches the
 * IDC database under the alias IDC_DATABASE. It then builds a row header from the system GUID and
 * hands a pivot query, the header and output naming to the engine's logging call. Any exception is
 * logged rather than rethrown, and the engine is disposed on every path.
 */
using AnalyzerTask;
using Intel.SUR.Common;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

namespace CSMEAnalyzerTask
{
    public class CSMEAnalyzerTask : AnalyzerTaskBase
    {
        // Unique identifier for the task
        public const string ID = "CSMEAnalyzerTask";

        /// <summary>
        /// Passes the fixed ID together with the caller's dependencies and parameter string to the
        /// base class.
        /// </summary>
        public CSMEAnalyzerTask(List<string> dependencies, string paramString=null)
            : base(CSMEAnalyzerTask.ID, dependencies,paramString)
        {

        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
           // Declared outside the try so the finally block can dispose it, and left null so that
           // block can tell whether construction succeeded.
           DBQueryEngine qEngine = null;

            try
            {
                qEngine = new DBQueryEngine();

                //init DB Connection
                string atldbFilename = System.IO.Path.Combine(options.CollectorDataLocation, "CSME.atldb");
                qEngine.InitDBConnection(atldbFilename, options.Logger);
                // Single quotes in the path are doubled so the value stays one SQL string literal,
                // and a null filename is replaced before Replace is called so no
                // NullReferenceException is thrown there.
                String Attachsql = "ATTACH '" + (options.IdcDatabaseFilename ?? "").Replace("'", "''") + "' AS IDC_DATABASE";
                qEngine.RunQuery(Attachsql, null);

                // The inner UNION ALL gathers numeric rows from COUNTERS_ULL_TIME_DATA and text
                // rows from COUNTERS_STRING_TIME_DATA, each joined to INPUTS on both ID_INPUT and
                // SESSION_ID. The outer GROUP BY measurement_time turns each description into its
                // own column through max(case ...). Missing numeric columns become 0 and missing
                // text columns ''. For example, rows FWSTS1=5 and VERSION='x' at the same time
                // yield a single row with FWSTS1 5, the other numeric columns 0 and VERSION 'x'.
                // If one description repeats at the same time, only the larger value is kept.
                var queryFACT_CSME = @"select 
	                                strftime('%Y-%m-%d %H:%M:%f', measurement_time) as ts, 
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS1::' then value else 0 end) as FWSTS1,
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS2::' then value else 0 end) as FWSTS2,
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS3::' then value else 0 end) as FWSTS3,
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS4::' then value else 0 end) as FWSTS4,
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS5::' then value else 0 end) as FWSTS5,
	                                max(case when input_description = 'FW:VPRO:ME:FWSTS6::' then value else 0 end) as FWSTS6,
	                                max(case when input_description = 'FW:VPRO:ME:SVN::' then value else 0 end) as SVN,
	                                max(case when input_description = 'FW:VPRO:ME:VERSION::' then value else '' end) as VERSION,
	                                max(case when input_description = 'FW:VPRO:ME:OEMKH1::' then value else '' end) as OEMKH1,
	                                max(case when input_description = 'FW:VPRO:ME:OEMKH1_HW::' then value else '' end) as OEMKH1_HW,
	                                max(case when input_description = 'FW:VPRO:ME:OEMKH2::' then value else '' end) as OEMKH2,
	                                max(case when input_description = 'FW:VPRO:ME:OEMKH2_HW::' then value else '' end) as OEMKH2_HW
                                from
                                (
	                                select 
		                                MEASUREMENT_TIME,
		                                INPUT_DESCRIPTION,
		                                VALUE
	                                from 
	                                (
		                                SELECT 
			                                a.MEASUREMENT_TIME,
			                                b.INPUT_DESCRIPTION,
			                                a.VALUE
		                                FROM 
			                                COUNTERS_ULL_TIME_DATA as a 
		                                inner join 
			                                INPUTS as b
		                                on 
			                                a.ID_INPUT = b. ID_INPUT 
		                                and 
		                                	a.SESSION_ID = b.SESSION_ID
		                                where
			                                b.input_description in ('FW:VPRO:ME:FWSTS1::','FW:VPRO:ME:FWSTS2::','FW:VPRO:ME:FWSTS3::','FW:VPRO:ME:FWSTS4::','FW:VPRO:ME:FWSTS5::','FW:VPRO:ME:FWSTS6::', 'FW:VPRO:ME:SVN::')
		
		                                UNION ALL 
		
		                                SELECT 
			                                a.MEASUREMENT_TIME,
			                                b.INPUT_DESCRIPTION,
			                                a.VALUE
		                                FROM 
			                                COUNTERS_STRING_TIME_DATA as a 
		                                inner join 
			                                INPUTS as b
		                                on 
			                                a.ID_INPUT = b. ID_INPUT 
		                                and 
		                                	a.SESSION_ID = b.SESSION_ID
		                                where
			                                b.input_description in ('FW:VPRO:ME:VERSION::','FW:VPRO:ME:OEMKH1::','FW:VPRO:ME:OEMKH1_HW::','FW:VPRO:ME:OEMKH2::','FW:VPRO:ME:OEMKH2_HW::')
	                                )
                                )
                                group by 
	                                measurement_time;";
               
                 string logHeader = null;
                 // The header is filled through the ref argument, so it must be fetched before it
                 // is copied into the config.
                 qEngine.GetV8RowHeader(options.SystemGuid, ref logHeader, '\u0001');
                
                LogQueryResultsConfig lqrc;
                lqrc = new LogQueryResultsConfig();
                // The header set here is written as the prefix of the logged results.
                lqrc.Prefix = logHeader;
                 lqrc.DirectoryPath = options.CollectorDataLocation;
                // Output files go into the collector data directory and their names begin with
                // this prefix.
                lqrc.FilenamePrefix = "V8_2_CSMEAnalyzerTask_";
                lqrc.Query = queryFACT_CSME;

                // Runs the query and writes its results according to the settings in lqrc.
                qEngine.LogQueryResults(lqrc);
            }
            catch (Exception ex)
            {
                // The full exception text is logged and the exception is not rethrown, so callers
                // of Execute see no failure.
                LogAtlMessage(SvcLogger.LogLevel.SVCLOG_ERROR, SvcLogger.AtlErrorCodes.ATLERR_ANALYZER_RUNTIME, "Exception while running CSME analyzer task: " + ex.ToString(), "V8_2_CSMEAnalyzerTask");
            }
            finally
            {
                // qEngine is still null if the DBQueryEngine constructor threw, and the check
                // skips Dispose in that case.
                if (qEngine != null)
                    qEngine.Dispose();
            }
        }
    }
}
