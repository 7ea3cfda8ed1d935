/*
 * Builds a temporary SQLite database next to the collector data, attaches the raw collector
 * database to it and prepares session bookkeeping tables. It then hands one battery query to
 * LogQueryResults under the V8BATTINFO file prefix. Sessions are split into valid ones, which have
 * all four open/close time keys and last more than 180 seconds, and invalid ones, which are tagged
 * with a reason. An analysis_interval view gives the overall start and end of collection. Both the
 * session tables and the interval feed all_session_ids, which the final query joins to restrict
 * and annotate the battery rows. The statements run one after another because each reads objects
 * created by the earlier ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Intel.SUR.Common;
using static Intel.SUR.Common.SvcLogger;

namespace AnalyzerTask
{
    public class StaticBatteryAnalyzerTask : AnalyzerTaskBase
    {
        /// <summary>
        /// This is the same string the constructor passes to the base class as the task name.
        /// </summary>
        public const string ID = "StaticBatteryAnalyserTask";

        public StaticBatteryAnalyzerTask(List<string> dependencies, string paramString = null)
            : base("StaticBatteryAnalyserTask", dependencies, paramString)
        {
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            DBQueryEngine dbQueryEngine = null;

            // Pairs each design-capacity or full-charge-capacity reading with the ACPI-BATTERY
            // string counters taken at the same time and with the same private_data, and with the
            // battery count taken at the same time. It keeps only sessions listed in
            // all_session_ids. Each session, time and private_data group yields one row: chemistry
            // falls back to NA, and a missing capacity or count falls back to 0. ts and the
            // interval columns are not grouped, which SQLite allows by taking them from one row of
            // the group.
            string query = @"select strftime('%Y-%m-%d %H:%M:%S',e.interval_start_utc) as interval_start_utc,
                    strftime('%Y-%m-%d %H:%M:%S',e.interval_end_utc) as interval_end_utc,
                    strftime('%Y-%m-%d %H:%M:%S',e.interval_start_local) as interval_start_local,
                    strftime('%Y-%m-%d %H:%M:%S',e.interval_end_local) as interval_end_local, 
					a.measurement_time as ts,b.private_data as private_data,
					coalesce( max( case when b.input_description = 'ACPI-BATTERY:::CHEMISTRY::' then b.value end ), 'NA' ) as chemistry,
                    max( case when a.input_description = 'ACPI-BATTERY:::THEORETICAL_CAPACITY:mWh:' then a.value else 0 end ) as designed_capacity,
                    max( case when a.input_description = 'ACPI-BATTERY:::FULL_CHARGE_CAPACITY:mWh:' then a.value else 0 end ) as full_charge_capacity,
                    max( case when c.input_description = 'ACPI-BATTERY:::BATTERY_COUNT::' then c.value else 0 end ) as battery_count 
                    from 
					(select a.SESSION_ID,
                    datetime(c.measurement_time) as measurement_time,c.private_data as private_data,b.input_description,c.value 
                    from input_libraries a inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and  a.SESSION_ID = b.SESSION_ID 
                    inner join counters_ULL_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID
                    where b.input_description = 'ACPI-BATTERY:::THEORETICAL_CAPACITY:mWh:' or b.input_description = 'ACPI-BATTERY:::FULL_CHARGE_CAPACITY:mWh:') a
					left join
					(select a.SESSION_ID,datetime(c.measurement_time) as measurement_time,c.private_data as private_data,b.input_description,c.value 
                    from input_libraries a inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
                    inner join counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
                    where a.name = 'ACPI-BATTERY') b 
					on a.measurement_time=b.measurement_time and a.private_data = b.private_data
                    left join
					(select a.SESSION_ID,datetime(c.measurement_time) as measurement_time,c.private_data as private_data,b.input_description,c.value 
                    from input_libraries a inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
                    inner join counters_ULL_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
                    where b.input_description = 'ACPI-BATTERY:::BATTERY_COUNT::') c			
					on a.measurement_time=c.measurement_time 
					INNER join all_session_ids e on e.session_id = a.session_id  
                    cross join analysis_interval
					group by  e.session_id,b.measurement_time, b.private_data";

            try
            {
                // Assigned inside the try so that the finally block can dispose the engine whether
                // or not setup fails.
                dbQueryEngine = new DBQueryEngine();
                // The working tables are created in battery.atldb under the collector data folder,
                // not in the raw database.
                string temporarydb = Path.Combine(options.CollectorDataLocation, "battery.atldb");
                dbQueryEngine.InitDBConnection(temporarydb, options.Logger);

                //attach raw database
                string attachQuery = @"ATTACH '" + (options.IdcDatabaseFilename ?? string.Empty).Replace("'", "''") + "' AS IDC_DATABASE";
                // Single quotes in the path are doubled so that the ATTACH string literal stays
                // well-formed, and a null filename becomes an empty string. Unqualified names such
                // as db_meta_data are looked up by SQLite in the main database first and then in
                // attached ones, so they are read from IDC_DATABASE unless battery.atldb has a
                // table of that name.
                dbQueryEngine.RunQuery(attachQuery);
                //get valid sessions
                string validSessions = @"create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";

                // A session is valid only if all four time keys are present and non-null (numrows
                // = 4) and it lasts more than 180 seconds. interval_sec is the difference of the
                // two UTC times in epoch seconds, so open 10:00:00 and close 10:03:01 gives 181
                // and passes, while 10:02:59 gives 179 and does not.
                string validSessionQuery = @"insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,
                 strftime('%s',close_time_utc) - strftime( '%s', open_time_utc ) as interval_sec from 
					 (select session_id,count(*) as numrows from db_meta_data where key in ('OPEN_TIME_UTC', 'CLOSE_TIME_UTC', 'OPEN_TIME_LOCAL', 'CLOSE_TIME_LOCAL') 
						and value is not NULL group by session_id) a 
                 inner join 
					 (select session_id,max(case when key = 'OPEN_TIME_UTC' then datetime(value) end ) as open_time_utc,
                 max(case when key = 'CLOSE_TIME_UTC' then datetime(value) end ) as close_time_utc,
                 max(case when key = 'OPEN_TIME_LOCAL' then datetime(value) end ) as open_time_local,
                 max(case when key = 'CLOSE_TIME_LOCAL' then datetime(value) end ) as close_time_local 
					 from db_meta_data
					 where key in ('OPEN_TIME_UTC', 'CLOSE_TIME_UTC', 'OPEN_TIME_LOCAL', 'CLOSE_TIME_LOCAL') 
					 and value is not NULL group by session_id) b 
                 on a.session_id = b.session_id 
					 where numrows = 4 
					 and 
						strftime( '%s', close_time_utc ) - strftime( '%s', open_time_utc ) > 180";

            // Plain CREATE TABLE fails in SQLite when the table already exists, so every table
            // here must be absent from battery.atldb beforehand.
            dbQueryEngine.RunQuery(validSessions);
            dbQueryEngine.RunQuery(validSessionQuery);



            //create a table with session ids
            string table_freqResidency = @"create table tmp_all_session_ids
                                                        (
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime
                                                        )";

            // Lists every session in db_meta_data, valid or not, and keeps the time values as raw
            // text rather than normalising them with datetime(). A key a session lacks becomes
            // NULL.
            string all_freqResidencyList = @"insert into tmp_all_session_ids
                                                        select 
                                                        	session_id,
                                                        	max(case	
                                                        		when key = 'OPEN_TIME_UTC' then (value)
                                                        	end ) as open_time_utc,
                                                        	max(case 
                                                        		when key = 'CLOSE_TIME_UTC' then (value)
                                                        	end ) as close_time_utc,
                                                        	max(case
                                                        		when key = 'OPEN_TIME_LOCAL' then (value)
                                                        	end ) as open_time_local,
                                                        	max(case
                                                        		when key = 'CLOSE_TIME_LOCAL' then (value)
                                                        	end ) as close_time_local
                                                        from 
                                                        	db_meta_data
                                                        group by
                                                        	session_id";

            dbQueryEngine.RunQuery(table_freqResidency);
            // Must run before the analysis_interval view is created and queried, because the view
            // reads tmp_all_session_ids.
            dbQueryEngine.RunQuery(all_freqResidencyList);

            //get reference interval 
            string analysis_interval = @"create view analysis_interval
                                                    as
                                                    select distinct 
                                                    	datetime(a.interval_start_utc) as interval_start_utc,
                                                    	datetime(a.interval_end_utc) as interval_end_utc,
                                                    	datetime(b.open_time_local) as interval_start_local,
                                                    	datetime(c.close_time_local) as interval_end_local
                                                    from
                                                    (
                                                    	select
                                                    		min( open_time_utc ) as interval_start_utc,
                                                    		max( close_time_utc ) as interval_end_utc
                                                    	from	
                                                    		tmp_all_session_ids 
                                                    ) a
                                                    inner join	
                                                    	tmp_all_session_ids b
                                                    on
                                                    	a.interval_start_utc = b.open_time_utc
                                                    inner join	
                                                    	tmp_all_session_ids c
                                                    on
                                                    	a.interval_end_utc = c.close_time_utc
                                                    limit 1";

            // The view takes the earliest open and latest close UTC time over all sessions, and
            // takes the local times from the sessions holding those two values; limit 1 keeps a
            // single row. If no session has both UTC times, the joins match nothing and the view
            // is empty. Every cross join with it, and therefore all_session_ids, then has no rows.
            dbQueryEngine.RunQuery(analysis_interval);

            //create a view to get invalid sessions (based on input criteria)
            string invalidSessions = @"create table invalid_session_ids
                                                        (
                                                        	analysis_open_time_utc datetime,
                                                        	analysis_close_time_utc	datetime,
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime,
                                                        	interval_sec int,
                                                        	reason text
                                                        )";

            // Covers every session not in valid_session_ids. The reason is missing timestamps when
            // either UTC time is absent, reversed order when interval_sec is negative, and too
            // short when it is at most 180. A session lasting, say, 300 seconds but lacking a
            // local time key is invalid with a NULL reason. The cross-joined minimum and maximum
            // over valid sessions always form one row, NULLs if there are none, so rows are never
            // dropped by that join.
            string invalidSessionsQuery = @"insert into invalid_session_ids
                                                    SELECT
                                                	a.analysis_open_time_utc,
                                                	a.analysis_close_time_utc,
                                                	session_id,
                                                	open_time_utc,
                                                	close_time_utc,
                                                	open_time_local,
                                                	close_time_local,
                                                	interval_sec,
                                                	case
                                                		when interval_sec is null then 'Missing open/close utc timestamp'
                                                		when interval_sec < 0 then 'Invalid time stamps. close_time_utc < open_time_utc'
                                                		when interval_sec <= 180 then 'Session less than three minutes long.'
                                                	end as reason
                                                from
                                                (
                                                select
                                                	b.session_id,
                                                	b.open_time_utc,
                                                	b.close_time_utc,
                                                	b.open_time_local,
                                                	b.close_time_local,
                                                	strftime( '%s', close_time_utc ) - strftime( '%s', open_time_utc ) as interval_sec
                                                from
                                                (
                                                	select 
                                                		session_id, 
                                                		count(*) as numrows
                                                	from
                                                		IDC_DATABASE.db_meta_data
                                                	group by
                                                		session_id
                                                ) a
                                                inner join	
                                                (
                                                	select 
                                                		session_id,
                                                		max(case	
                                                			when key = 'OPEN_TIME_UTC' then datetime(value)
                                                		end ) as open_time_utc,
                                                		max(case 
                                                			when key = 'CLOSE_TIME_UTC' then datetime(value)
                                                		end ) as close_time_utc,
                                                		max(case
                                                			when key = 'OPEN_TIME_LOCAL' then datetime(value)
                                                		end ) as open_time_local,
                                                		max(case
                                                			when key = 'CLOSE_TIME_LOCAL' then datetime(value)
                                                		end ) as close_time_local
                                                	from 
                                                		IDC_DATABASE.db_meta_data
                                                	group by
                                                		session_id
                                                )	b
                                                on
                                                	a.session_id = b.session_id
                                                where
                                                	a.session_id not in ( select session_id from valid_session_ids )
                                                ) qa
                                                cross join
                                                (
                                                select 
                                                	min( open_time_utc) as analysis_open_time_utc,
                                                	max( close_time_utc) as analysis_close_time_utc
                                                from	
                                                	valid_session_ids
                                                ) a";

            // Must follow the valid-session insert, because the NOT IN test and the analysis range
            // both read valid_session_ids.
            dbQueryEngine.RunQuery(invalidSessions);
            dbQueryEngine.RunQuery(invalidSessionsQuery);

            //create all valid and invalid session ids combined list
            string all_session_ids_creation = @"create table all_session_ids
                                                    (
                                                    	interval_start_utc datetime,
                                                    	interval_end_utc	datetime,
                                                    	interval_start_local datetime,
                                                    	interval_end_local	datetime,
                                                    	session_id int,
                                                    	open_time_utc datetime,
                                                    	close_time_utc datetime,
                                                    	open_time_local datetime,
                                                    	close_time_local datetime,
                                                    	interval_sec int,
                                                    	is_valid text,
                                                    	reason text
                                                    )";

            // Invalid sessions are stored with is_valid = 'invalid' and their reason; the
            // analysis_open/close columns of invalid_session_ids are not copied.
            string all_session_ids_insert_invalid = @"insert into all_session_ids
                                                            select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                            open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'invalid' as is_valid,reason from
                                                            ( 
                                                            invalid_session_ids
                                                            cross join 
                                                            analysis_interval
                                                            )";

            // Valid sessions get is_valid = 'valid' and an empty reason. Like the invalid ones,
            // they take the four interval columns from analysis_interval.
            string all_session_ids_insert_valid = @"insert into all_session_ids
                                                        select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                        open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'valid' as is_valid,'' from
                                                        ( 
                                                        valid_session_ids
                                                        cross join 
                                                        analysis_interval
                                                        )";

            // The combined table must exist and be filled before the battery query runs, because
            // that query inner-joins all_session_ids and cross-joins analysis_interval.
            dbQueryEngine.RunQuery(all_session_ids_creation);
            dbQueryEngine.RunQuery(all_session_ids_insert_invalid);
            dbQueryEngine.RunQuery(all_session_ids_insert_valid);

            // The battery query and its output settings are passed to LogQueryResults: the system
            // GUID as the row prefix, the collector data folder as the directory, and V8BATTINFO
            // as the filename prefix.
            LogQueryResultsConfig logQueryResultsConfig = new LogQueryResultsConfig();
            logQueryResultsConfig.Query = query;
            logQueryResultsConfig.Prefix = options.SystemGuid;
            logQueryResultsConfig.DirectoryPath = options.CollectorDataLocation;
            logQueryResultsConfig.FilenamePrefix = "V8BATTINFO";
            dbQueryEngine.LogQueryResults(logQueryResultsConfig);
            }
        catch (Exception e)
        {
            // Any exception from setup, a statement or the final logging call ends the task here
            // with an error tagged V8BATTINFO; the statements after the failing one do not run.
            this.LogAtlMessage(LogLevel.Error,
                               AtlErrorCodes.TASK_EXE_FAILED,
                               "Exception while running static battery analyzer task: " + e.ToString(),
                               "V8BATTINFO");
        }
        finally
        {
            // The engine is disposed on every path. It is null only if the DBQueryEngine
            // constructor itself threw.
            if (dbQueryEngine != null)
                dbQueryEngine.Dispose();
            }
        }

    }
}
