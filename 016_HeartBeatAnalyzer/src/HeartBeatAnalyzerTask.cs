/*
 * Computes, for each day of the collected period, how much time the task heartbeat and the service
 * heartbeat were seen, and writes two result sets. Execute opens the heartbeat database in the
 * collector data folder and attaches the IDC database. It then runs a fixed chain of SQL
 * statements that sort sessions into valid or invalid, take the overall interval they cover, and
 * split that interval at local midnights into per-day durations. For each day it converts distinct
 * heartbeat sample times into seconds at five seconds per sample, split by session validity and
 * given as a percentage of the day's duration. Every statement reads tables built by earlier ones,
 * so the order of calls must be kept; any exception is logged rather than thrown, and the engine
 * is always disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Reflection;
using System.Security.Principal;
using System.Data;
using AnalyzerTask;
using Intel.SUR.Common;
namespace HeartBeatAnalyzer
{
    /// <summary>
    /// Analyzer task whose whole run happens in Execute. It keeps no fields of its own beyond the
    /// constants and what the base class holds, so each call of Execute starts from the options it
    /// is given.
    /// </summary>
    public class HeartBeatAnalyzerTask : AnalyzerTaskBase
    {
        /// <summary>
        /// Passed to the base constructor. The Id used below for output and logging is read back
        /// from the base.
        /// </summary>
        public const string ID = "HeartBeatAnalyzerTask";
        /// <summary>
        /// File prefix for the result set built from samples whose input description matches
        /// HEART::BEAT:TASK::.
        /// </summary>
        public const string HEARTBEAT_TASK_FILEPREFIX = "V8HEART_BEAT_TASK";
        /// <summary>
        /// File prefix for the result set built from samples whose input description matches
        /// HEART::BEAT:SERVICE::.
        /// </summary>
        public const string HEARTBEAT_SERVICE_FILEPREFIX = "V8HEART_BEAT_SERVICE";
        /// <summary>
        /// Hands the fixed ID, the given dependency list and the optional parameter string to the
        /// base constructor; nothing else is stored.
        /// </summary>
        public HeartBeatAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        { 
        }

        /// <summary>
        /// Runs the full analysis in one pass. It takes from options the collector data folder, the
        /// IDC database path, the system GUID and the logger. The work tables and the view it
        /// creates in the heartbeat database are not dropped here.
        /// </summary>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Declared outside the try so the finally block can reach it. It is still null if the
            // constructor throws, which the null check there handles.
            DBQueryEngine queryEngine = null;

            // The try wraps every database step, so a failing statement stops all later ones and
            // control goes straight to the catch.
            try
            {
                queryEngine = new DBQueryEngine();
                // The heartbeat database is always the file heartbeat.atldb inside the collector
                // data folder. Every unqualified table name below is looked up in it before the
                // attached database.
                string atlDbFile = Path.Combine(options.CollectorDataLocation, "heartbeat.atldb");
                // Opens the connection that every later RunQuery and RetrieveTableData call uses,
                // so it must run first.
                queryEngine.InitDBConnection(atlDbFile, options.Logger);

                // Builds the ATTACH statement as literal SQL. Each single quote in the path is
                // doubled so the path stays one string literal, for example it's.db becomes
                // it''s.db. A null filename becomes an empty string.
                string query = "ATTACH '" + (options.IdcDatabaseFilename ?? string.Empty).Replace("'", "''") + "' AS IDC_DATABASE";
                // Must run before any statement that names IDC_DATABASE. If the attach throws,
                // nothing after it runs.
                queryEngine.RunQuery(query);
                string colnames = null;

                // Called with the system GUID once the connection is open and before any work
                // table is built. colnames is passed by reference so the engine can assign it.
                queryEngine.GetV8RowHeader(options.SystemGuid, ref colnames);

                //First gather all the sessions that are valid, which will informs us, start and end time of one iteration of analysis.
                string validssessiontable = "create table valid_session_ids (session_id int" +
                                                    ",open_time_utc datetime" +
                                                    ",close_time_utc datetime" +
                                                    ",open_time_local datetime" +
                                                    ",close_time_local datetime" +
                                                    ",interval_sec int)";

                //Collector session must be over 3 minutes long. Assumtion is that one sample is collected every 30 seconds,
                //hence need minimum of 4 samples to start analysis. Using a superset assumption of time > 3 minutes to start analysis
                //The S0 logs have a 5 min boundary from idletimeframe table. So anyways events in the first 
                //and last five minutes would be collected for s0.
                string validsessionids = "insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,\n" +
                                                    "" + "	     strftime('%s',close_time_utc) - strftime( '%s', open_time_utc ) as interval_sec from \n" +
                                                    "" + "		 (select session_id,count(*) as numrows from db_meta_data where key in ('OPEN_TIME_UTC', 'CLOSE_TIME_UTC', 'OPEN_TIME_LOCAL', 'CLOSE_TIME_LOCAL') \n" +
                                                    "" + "		and value is not NULL group by session_id) a \n" +
                                                    "" + "     inner join \n" +
                                                    "" + "	     (select session_id,max(case when key = 'OPEN_TIME_UTC' then datetime(value) end ) as open_time_utc,\n" +
                                                    "" + "     max(case when key = 'CLOSE_TIME_UTC' then datetime(value) end ) as close_time_utc,\n" +
                                                    "" + "     max(case when key = 'OPEN_TIME_LOCAL' then datetime(value) end ) as open_time_local,\n" +
                                                    "" + "     max(case when key = 'CLOSE_TIME_LOCAL' then datetime(value) end ) as close_time_local \n" +
                                                    "" + "	 from db_meta_data\n" +
                                                    "" + "	 where key in ('OPEN_TIME_UTC', 'CLOSE_TIME_UTC', 'OPEN_TIME_LOCAL', 'CLOSE_TIME_LOCAL') \n" +
                                                    "" + "	 and value is not NULL group by session_id) b \n" +
                                                    "" + "     on a.session_id = b.session_id \n" +
                                                    "" + "	 where numrows = 4 \n" +
                                                    "" + "	 and \n" +
                                                    "" + "		strftime( '%s', close_time_utc ) - strftime( '%s', open_time_utc ) > 180";
                                                            

                
                // None of the create statements use IF NOT EXISTS, so these tables and the view
                // must not already exist in the heartbeat database. If one does, the create throws
                // and the catch ends the run.
                queryEngine.RunQuery(validssessiontable);
                // Keeps a session only when all four timestamp keys have non-null values (numrows
                // = 4) and close minus open UTC exceeds 180 seconds. For example, open 10:00:00
                // and close 10:05:00 give interval_sec 300, so the session is kept. A close of
                // 10:03:00 gives 180 and is dropped, because the test is strictly greater. A
                // repeated key pushes numrows past 4 and also drops the session. db_meta_data is
                // unqualified, so SQLite searches main before IDC_DATABASE.
                queryEngine.RunQuery(validsessionids);


                //We can't use valid session ids, to calculate the aggregate time duration because we don't want to consider
                //time with invalid/missing boot_ids. The aggregate time duration will be used to graph, all the event for a 
                //session over time i.e. just for the purpose of graphing. If we had used valid start and stop times only
                //our valid events on the graph would show only overlapping times, but we might have time with no valid
                //events which we want to show as invalid cause no valid sleeping took place. Also our total aggregate
                //time duration which we use to calc percentages wouldn't match with a graph actually showing time duration.
                string alltaskssessiontable = "create table tmp_all_session_ids\n" +
                                                "" + "                                        (\n" +
                                                "" + "                                        	session_id int,\n" +
                                                "" + "                                        	open_time_utc datetime,\n" +
                                                "" + "                                        	close_time_utc datetime,\n" +
                                                "" + "                                        	open_time_local datetime,\n" +
                                                "" + "                                        	close_time_local datetime\n" +
                                                "" + "                                        )";
                // Pivots every session in db_meta_data into one row holding its four raw timestamp
                // values, with no null, count or duration filter. A session lacking a key gets
                // NULL in that column, and min and max later ignore NULL. Unlike
                // valid_session_ids, the values are not passed through datetime(), so they keep
                // the text format stored in the metadata.
                string alltasksessionids = "insert into tmp_all_session_ids\n" +
                                            "" + "                                        select \n" +
                                            "" + "                                        	session_id,\n" +
                                            "" + "                                        	max(case\t\n" +
                                            "" + "                                        		when key = 'OPEN_TIME_UTC' then (value)\n" +
                                            "" + "                                        	end ) as open_time_utc,\n" +
                                            "" + "                                        	max(case \n" +
                                            "" + "                                        		when key = 'CLOSE_TIME_UTC' then (value)\n" +
                                            "" + "                                        	end ) as close_time_utc,\n" +
                                            "" + "                                        	max(case\n" +
                                            "" + "                                        		when key = 'OPEN_TIME_LOCAL' then (value)\n" +
                                            "" + "                                        	end ) as open_time_local,\n" +
                                            "" + "                                        	max(case\n" +
                                            "" + "                                        		when key = 'CLOSE_TIME_LOCAL' then (value)\n" +
                                            "" + "                                        	end ) as close_time_local\n" +
                                            "" + "                                        from \n" +
                                            "" + "                                        	db_meta_data\n" +
                                            "" + "                                        group by\n" +
                                            "" + "                                        	session_id";

                queryEngine.RunQuery(alltaskssessiontable);
                // Must be filled before analysis_interval is queried, since that view reads only
                // this table.
                queryEngine.RunQuery(alltasksessionids);
                
                //We need an interval to use as the time for those parts of session for which there is no data available.
                //There is no past data available at least for the current clockticks analysis, after about 6 months we will start
                //losing data due to purge and then that interval would be used. This is a view which will be created in memory.
                string analysisinterval = "create view analysis_interval\n" +
                                            "" + "                                                    as\n" +
                                            "" + "                                                    select distinct \n" +
                                            "" + "                                                    	datetime(a.interval_start_utc) as interval_start_utc,\n" +
                                            "" + "                                                    	datetime(a.interval_end_utc) as interval_end_utc,\n" +
                                            "" + "                                                    	datetime(b.open_time_local) as interval_start_local,\n" +
                                            "" + "                                                    	datetime(c.close_time_local) as interval_end_local\n" +
                                            "" + "                                                    from\n" +
                                            "" + "                                                    (\n" +
                                            "" + "                                                    	select\n" +
                                            "" + "                                                    		min( open_time_utc ) as interval_start_utc,\n" +
                                            "" + "                                                    		max( close_time_utc ) as interval_end_utc\n" +
                                            "" + "                                                    	from	\n" +
                                            "" + "                                                    		tmp_all_session_ids \n" +
                                            "" + "                                                    ) a\n" +
                                            "" + "                                                    inner join	\n" +
                                            "" + "                                                    	tmp_all_session_ids b\n" +
                                            "" + "                                                    on\n" +
                                            "" + "                                                    	a.interval_start_utc = b.open_time_utc\n" +
                                            "" + "                                                    inner join	\n" +
                                            "" + "                                                    	tmp_all_session_ids c\n" +
                                            "" + "                                                    on\n" +
                                            "" + "                                                    	a.interval_end_utc = c.close_time_utc\n" +
                                            "" + "                                                    limit 1";

                // The view takes the earliest open and the latest close UTC across all sessions.
                // It joins back to the sessions owning those values to get the local open of the
                // first and the local close of the last. limit 1 keeps one row when several
                // sessions share an extreme time. If the table has no open or no close value, the
                // view returns no row, and every cross join with it below then yields nothing. As
                // a view it is recomputed each time it is referenced.
                queryEngine.RunQuery(analysisinterval);


                //Now we will create a table for capturing data about invalid sessions. Since these sessions have invalid/missing boot ids
                //they can give us false information for sleeping hours. Because we assume if a sleep state was cut between by a 
                //session open or close and the subsequent one missing, then we would consider it as continued sleeping.
                string invalidssessiontable = "create table invalid_session_ids\n" +
                                                    "" + "                                                        (\n" +
                                                    "" + "                                                        	analysis_open_time_utc datetime,\n" +
                                                    "" + "                                                        	analysis_close_time_utc	datetime,\n" +
                                                    "" + "                                                        	session_id int,\n" +
                                                    "" + "                                                        	open_time_utc datetime,\n" +
                                                    "" + "                                                        	close_time_utc datetime,\n" +
                                                    "" + "                                                        	open_time_local datetime,\n" +
                                                    "" + "                                                        	close_time_local datetime,\n" +
                                                    "" + "                                                        	interval_sec int,\n" +
                                                    "" + "                                                        	reason text\n" +
                                                    "" + "                                                        )";

                // Takes every session in IDC_DATABASE.db_meta_data that is not in
                // valid_session_ids and computes interval_sec the same way. It labels each
                // session: a NULL interval gives the missing-timestamp reason, a negative one the
                // close-before-open reason, and 0 to 180 seconds the too-short reason. A session
                // that matches none of these, such as one over 180 seconds, gets a NULL reason.
                // The cross join adds the earliest valid open and the latest valid close to every
                // row. That aggregate always yields one row, so with no valid sessions the rows
                // are still inserted with NULL analysis times.
                string invalidssessionids = "insert into invalid_session_ids\n" +
                                            "" + "                                                    SELECT\n" +
                                            "" + "                                                a.analysis_open_time_utc,\n" +
                                            "" + "                                                a.analysis_close_time_utc,\n" +
                                            "" + "                                                	session_id,\n" +
                                            "" + "                                                	open_time_utc,\n" +
                                            "" + "                                                	close_time_utc,\n" +
                                            "" + "                                                	open_time_local,\n" +
                                            "" + "                                                	close_time_local,\n" +
                                            "" + "                                                	interval_sec,\n" +
                                            "" + "                                                	case\n" +
                                            "" + "                                                		when interval_sec is null then 'Missing open/close utc timestamp'\n" +
                                            "" + "                                                		when interval_sec < 0 then 'Invalid time stamps. close_time_utc < open_time_utc'\n" +
                                            "" + "                                                		when interval_sec <= 180 then 'Session less than three minutes long.'\n" +
                                            "" + "                                                	end as reason\n" +
                                            "" + "                                                from\n" +
                                            "" + "                                                (\n" +
                                            "" + "                                                select\n" +
                                            "" + "                                                	b.session_id,\n" +
                                            "" + "                                                	b.open_time_utc,\n" +
                                            "" + "                                                	b.close_time_utc,\n" +
                                            "" + "                                                	b.open_time_local,\n" +
                                            "" + "                                                	b.close_time_local,\n" +
                                            "" + "                                                	strftime( '%s', close_time_utc ) - strftime( '%s', open_time_utc ) as interval_sec\n" +
                                            "" + "                                                from\n" +
                                            "" + "                                                (\n" +
                                            "" + "                                                	select \n" +
                                            "" + "                                                		session_id, \n" +
                                            "" + "                                                		count(*) as numrows\n" +
                                            "" + "                                                	from\n" +
                                            "" + "                                                		IDC_DATABASE.db_meta_data\n" +
                                            "" + "                                                	group by\n" +
                                            "" + "                                                		session_id\n" +
                                            "" + "                                                ) a\n" +
                                            "" + "                                                inner join	\n" +
                                            "" + "                                                (\n" +
                                            "" + "                                                	select \n" +
                                            "" + "                                                		session_id,\n" +
                                            "" + "                                                		max(case	\n" +
                                            "" + "                                                			when key = 'OPEN_TIME_UTC' then datetime(value)\n" +
                                            "" + "                                                		end ) as open_time_utc,\n" +
                                            "" + "                                                		max(case \n" +
                                            "" + "                                                			when key = 'CLOSE_TIME_UTC' then datetime(value)\n" +
                                            "" + "                                                		end ) as close_time_utc,\n" +
                                            "" + "                                                		max(case\n" +
                                            "" + "                                                			when key = 'OPEN_TIME_LOCAL' then datetime(value)\n" +
                                            "" + "                                                		end ) as open_time_local,\n" +
                                            "" + "                                                		max(case\n" +
                                            "" + "                                                			when key = 'CLOSE_TIME_LOCAL' then datetime(value)\n" +
                                            "" + "                                                		end ) as close_time_local\n" +
                                            "" + "                                                	from \n" +
                                            "" + "                                                		IDC_DATABASE.db_meta_data\n" +
                                            "" + "                                                	group by\n" +
                                            "" + "                                                		session_id\n" +
                                            "" + "                                                )	b\n" +
                                            "" + "                                                on\n" +
                                            "" + "                                                	a.session_id = b.session_id\n" +
                                            "" + "                                                where\n" +
                                            "" + "                                                	a.session_id not in ( select session_id from valid_session_ids )\n" +
                                            "" + "                                                ) qa\n" +
                                            "" + "                                                cross join\n" +
                                            "" + "                                                (\n" +
                                            "" + "                                                select \n" +
                                            "" + "                                                	min( open_time_utc) as analysis_open_time_utc,\n" +
                                            "" + "                                                	max( close_time_utc) as analysis_close_time_utc\n" +
                                            "" + "                                                from	\n" +
                                            "" + "                                                	valid_session_ids\n" +
                                            "" + "                                                ) a";
                // Created and filled only after valid_session_ids is complete, since the not-in
                // filter and the cross join both read it.
                queryEngine.RunQuery(invalidssessiontable);
                // For example, open 10:00:00 and close 09:59:00 give interval_sec -60 and the
                // close-before-open reason. Open 10:00:00 and close 10:02:30 give 150 and the
                // too-short reason.
                queryEngine.RunQuery(invalidssessionids);
                

                //For the the graphs we need to aggregate all the times from valid and invalid sessions.
                string finalsessiontable = "create table all_session_ids\n" +
                                        "" + "                                                    (\n" +
                                        "" + "                                                    	interval_start_utc datetime,\n" +
                                        "" + "                                                    	interval_end_utc	datetime,\n" +
                                        "" + "                                                    	interval_start_local datetime,\n" +
                                        "" + "                                                    	interval_end_local	datetime,\n" +
                                        "" + "                                                    	session_id int,\n" +
                                        "" + "                                                    	open_time_utc datetime,\n" +
                                        "" + "                                                    	close_time_utc datetime,\n" +
                                        "" + "                                                    	open_time_local datetime,\n" +
                                        "" + "                                                    	close_time_local datetime,\n" +
                                        "" + "                                                    	interval_sec int,\n" +
                                        "" + "                                                    	is_valid text,\n" +
                                        "" + "                                                    	reason text\n" +
                                        "" + "                                                    )";


                // Inserts by position with no column list, so the select order must match the
                // all_session_ids definition. Each invalid session is paired with the single
                // analysis_interval row, so every row carries the same overall interval, the label
                // 'invalid' and the reason computed earlier.
                string invalidfinalsessions = "insert into all_session_ids\n" +
                                        "" + "                                                            select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,\n" +
                                        "" + "                                                            open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'invalid' as is_valid,reason from\n" +
                                        "" + "                                                            ( \n" +
                                        "" + "                                                            invalid_session_ids\n" +
                                        "" + "                                                            cross join \n" +
                                        "" + "                                                            analysis_interval\n" +
                                        "" + "                                                            )";

                // Same column order for valid sessions, labelled 'valid' with an empty string as
                // reason. If analysis_interval is empty, this insert and the one above add no
                // rows.
                string validfinalsessions = "insert into all_session_ids\n" +
                                    "" + "                                                        select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,\n" +
                                    "" + "                                                        open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'valid','' from\n" +
                                    "" + "                                                        ( \n" +
                                    "" + "                                                        valid_session_ids\n" +
                                    "" + "                                                        cross join \n" +
                                    "" + "                                                        analysis_interval\n" +
                                    "" + "                                                        )";


                // Created after both session tables and the view exist, because its two inserts
                // read all of them.
                queryEngine.RunQuery(finalsessiontable);
                queryEngine.RunQuery(invalidfinalsessions);
                // The per-day queries group by is_valid, so the order of the two inserts does not
                // change their result. Both must finish before those queries run.
                queryEngine.RunQuery(validfinalsessions);

                //##########################s0s3s4calcs###################
                //We will collect timestamps into one table.
                //Since heartbeat samples are collected every 5 seconds, we cannot directly use the timestamps from 
                //different tables. We need to create a timeline irrespective of from where we are getting the sample.
                //i.e. heart_beat evntt samples or S0 entry or exit times. This is essential because We need to calculate whether the event 
                //occurred inside a state or outside of a state or at the boundary of state. So collect ALL timestamps from the s0events and states tables
                //time calculated from state transitions runs on S0 or S3 or S4.

                string tmptablecalcstate = "create table tmp_s0_ts\n" +
                                                        "" + "							(\n" +
                                                        "" + "								ts datetime\n" +
                                                        "" + "							);";

                // Seeds the timeline with the local start of the analysis interval. If the view
                // has no row, nothing is inserted.
                string inserttmptablecalcstate_start = "insert into tmp_s0_ts\n" +
                                                        "" + "									select\n" +
                                                        "" + "										interval_start_local\n" +
                                                        "" + "									from\n" +
                                                        "" + "										analysis_interval;";

                // Adds the local end, so the timeline covers the whole interval whenever the view
                // has a row.
                string inserttmptablecalcstate_end = "insert into tmp_s0_ts\n" +
                                                    "" + "									select\n" +
                                                        "" + "										interval_end_local\n" +
                                                        "" + "									from\n" +
                                                        "" + "										analysis_interval;";

                //##############get for every day in between###########
                string inserttmptablecalcstate_timestamps = "insert into tmp_s0_ts\n" +
                                                    "" + "							WITH RECURSIVE\n" +
                                                    "" + "							  cnt(x) AS (\n" +
                                                    "" + "							     SELECT \n" +
                                                    "" + "									case when cast( julianday( interval_end_local ) - julianday( interval_start_local ) as int) > 0 then date( interval_start_local, '+1 day' ) end from analysis_interval\n" +
                                                    "" + "							     UNION ALL\n" +
                                                    "" + "							     SELECT date( x, '+1 day' ) FROM cnt, analysis_interval where x < date( interval_end_local )\n" +
                                                    "" + "							  )\n" +
                                                    "" + "							SELECT x FROM cnt;";

                // Removes the NULL that the recursive query inserts for short spans. It also
                // removes any timestamp later than two days after the current date, compared as
                // text against date('now','+2 day'). Either kind would otherwise become a row of
                // the duration table.
                string removenull_invalid_timestamps = "delete from tmp_s0_ts\n" +
                                                    "" + "						where ts is NULL or ts > date('now','+2 day');";

                // These steps must keep this order: create the table, add the start, end and
                // midnight timestamps, then run the cleanup delete.
                queryEngine.RunQuery(tmptablecalcstate);

                queryEngine.RunQuery(inserttmptablecalcstate_start);

                queryEngine.RunQuery(inserttmptablecalcstate_end);
                
                // Adds one date per local midnight inside the interval. The anchor yields the
                // start date plus one day only when end minus start is at least one whole day, and
                // each step adds a day while x is before the end date. For example, start D 22:00
                // and end D+2 08:00 differ by about 1.4 days, so D+1 and D+2 are added. A span
                // under 24 hours yields a NULL anchor and the step stops, so no midnight is added
                // even if the span crosses one.
                queryEngine.RunQuery(inserttmptablecalcstate_timestamps);
                queryEngine.RunQuery(removenull_invalid_timestamps);

                //We then sort the timestamps.
                string s0tmporderedts = "create table tmp_s0_ts_order\n" +
                                            "" + "								(\n" +
                                            "" + "									ts datetime\n" +
                                            "" + "								);";

                // Copies the timestamps into a fresh table in ascending order, so rowids follow
                // that order and the duration query can pair each row with the next. Dates from
                // the recursive query are bare YYYY-MM-DD text, so they sort before any timestamp
                // later on the same day.
                string orderedts = "insert into tmp_s0_ts_order\n" +
                                "" + "										select ts from tmp_s0_ts order by ts asc;";

                queryEngine.RunQuery(s0tmporderedts);

                // Must follow the delete; otherwise removed timestamps would still be numbered and
                // paired.
                queryEngine.RunQuery(orderedts);

                //Lastly, we use row id to calculate the difference between the timestamps.
                string tmpdurations = "create table tmp_dt_duration\n" +
                                        "" + "										(\n" +
                                        "" + "											dt datetime,\n" +
                                        "" + "											duration float\n" +
                                        "" + "										);";

                // Joins each ordered timestamp a to its successor b by rowid, so n timestamps give
                // n-1 rows. dt is the local date of a, and duration is the seconds from a to b.
                // For example, D 22:00:00, D+1, D+2 and D+2 08:00:00 give D with 7200, D+1 with
                // 86400 and D+2 with 28800. The last timestamp has no successor and produces no
                // row.
                string insertdurations = "insert into tmp_dt_duration\n" +
                                            "" + "										select \n" +
                                            "" + "											date(a.ts) as dt,\n" +
                                            "" + "											strftime( '%s', b.ts ) - strftime( '%s', a.ts ) as duration\n" +
                                            "" + "										from\n" +
                                            "" + "											tmp_s0_ts_order a\n" +
                                            "" + "										inner join	\n" +
                                            "" + "											tmp_s0_ts_order b\n" +
                                            "" + "										on\n" +
                                            "" + "											a.rowid + 1 = b.rowid;";

                // duration is declared float, which gives the column REAL affinity in SQLite. The
                // stored values are therefore real, and the percentage division later does not
                // truncate to an integer.
                queryEngine.RunQuery(tmpdurations);

                // A timeline with zero or one timestamp leaves this table empty, and both per-day
                // queries below then return no rows.
                queryEngine.RunQuery(insertdurations);


                //Lastly this will contain unique duration on a daily basis.
                //We will need to consider the following. Invalid timestamps - i.e. with no collector sessions around it or outside a collector
                //session or valid times should be inside a collector session.

                string actualsinvalidvalidtimes = "select \n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tstrftime('%Y-%m-%d %H:%M:%S',a.dt) as dt,\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\ta.duration,\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tifnull(b.valid_on_time,0) as valid_session_on_time,\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tifnull((b.valid_on_time/a.duration)*100,0) as valid_session_pcnt_on_time,\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tifnull(b.invalid_on_time,0) as invalid_session_on_time,\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tifnull((b.invalid_on_time/a.duration)*100,0) as invalid_session_pcnt_on_time\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\tfrom tmp_dt_duration a\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\tleft join\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t(select d.dt as dt, \n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\tmax(case when is_valid = 'valid' then ifnull(d.samples_count*5,0) else 0 end) valid_on_time,\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\tmax(case when is_valid = 'invalid' then ifnull(d.samples_count*5,0) else 0 end) invalid_on_time\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tfrom\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\t(select dt, sum(samples_count) as samples_count, is_valid\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tfrom\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\t(select date(measurement_time) as dt, count(distinct a.measurement_time) as samples_count, is_valid, b.session_id\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tfrom counters_ull_time_data a\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tinner join inputs b\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\ton a.id_input = b.id_input and a.session_id=b.session_id\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tinner join all_session_ids c\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\ton c.session_id=b.session_id\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\twhere b.input_description like 'HEART::BEAT:TASK::'\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tgroup by date(measurement_time), is_valid, b.session_id) s\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tgroup by s.dt, is_valid) d \n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tgroup by d.dt) b\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\ton a.dt=b.dt;";
                DataTable dataResults = new DataTable();
                
                // For each timeline day, counts distinct sample times per session and validity
                // label for inputs whose description matches 'HEART::BEAT:TASK::'. Because the
                // pattern has no wildcard, LIKE matches that exact text, ignoring ASCII case. The
                // counts are summed per day and label and turned into seconds at five seconds per
                // sample, and max(case) spreads a day's rows into valid and invalid columns. For
                // example, 1000 valid samples on an 86400-second day give 5000 seconds, about 5.79
                // percent. The left join keeps days without samples, and ifnull sets their values
                // to 0.
                dataResults = queryEngine.RetrieveTableData(actualsinvalidvalidtimes);
                
                // Writes the task result under its own prefix. The call is handed the open
                // queryEngine, so it must run before the finally block disposes it.
                AnalyzerTaskBase.GenerateATLOutput(dataResults, AssemblyVersion.ToString(), Id, options.SystemGuid, options.Logger, queryEngine, HEARTBEAT_TASK_FILEPREFIX, options.CollectorDataLocation);

                // Same per-day query as the task one, differing only in the input description
                // 'HEART::BEAT:SERVICE::'. The service heartbeat is therefore measured against the
                // same timeline, durations and session labels.
                string actualsinvalidvalidtimes1 = "select \n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tstrftime('%Y-%m-%d %H:%M:%S',a.dt) as dt,\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\ta.duration,\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tifnull(b.valid_on_time,0) as valid_session_on_time,\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tifnull((b.valid_on_time/a.duration)*100,0) as valid_session_pcnt_on_time,\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tifnull(b.invalid_on_time,0) as invalid_session_on_time,\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tifnull((b.invalid_on_time/a.duration)*100,0) as invalid_session_pcnt_on_time\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\tfrom tmp_dt_duration a\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\tleft join\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t(select d.dt as dt, \n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\tmax(case when is_valid = 'valid' then ifnull(d.samples_count*5,0) else 0 end) valid_on_time,\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\tmax(case when is_valid = 'invalid' then ifnull(d.samples_count*5,0) else 0 end) invalid_on_time\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tfrom\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\t(select dt, sum(samples_count) as samples_count, is_valid\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tfrom\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\t(select date(measurement_time) as dt, count(distinct a.measurement_time) as samples_count, is_valid, b.session_id\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tfrom counters_ull_time_data a\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tinner join inputs b\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\ton a.id_input = b.id_input and a.session_id=b.session_id\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tinner join all_session_ids c\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\ton c.session_id=b.session_id\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\twhere b.input_description like 'HEART::BEAT:SERVICE::'\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tgroup by date(measurement_time), is_valid, b.session_id) s\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tgroup by s.dt, is_valid) d \n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\t\tgroup by d.dt) b\n" +
                                                    "" + "\t\t\t\t\t\t\t\t\t\t\t\ton a.dt=b.dt;";
                
                dataResults = new DataTable();

                // Reuses every work table built above; nothing is rebuilt or cleared between the
                // two result sets.
                dataResults = queryEngine.RetrieveTableData(actualsinvalidvalidtimes1);
                // Written under the service prefix, so it stays separate from the task output
                // written earlier in this method.
                AnalyzerTaskBase.GenerateATLOutput(dataResults, AssemblyVersion.ToString(), Id, options.SystemGuid, options.Logger, queryEngine, HEARTBEAT_SERVICE_FILEPREFIX, options.CollectorDataLocation);

                
            }
            catch (Exception e)
            {
                // Any failure in any step arrives here. The exception text is logged with this
                // task's Id and not rethrown, so the caller sees a normal return and every step
                // after the failing one is skipped.
                LogAtlMessage(SvcLogger.LogLevel.LOGLEVEL_ERROR, SvcLogger.AtlErrorCodes.ERR_EXCEPTION_IN_ANALYZER, "Exception while running heart beat analyzer task: " + e.ToString(), this.Id);
            }
            finally
            {
                // Disposes the engine whether the run succeeded or failed. The null check covers a
                // failure in the DBQueryEngine constructor, where nothing was assigned.
                if (queryEngine != null)
                {
                    queryEngine.Dispose();
                }
            }
        }
    }
}
