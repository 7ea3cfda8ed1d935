/*
 * Builds Wi-Fi reports from a collector database. Execute opens wifi.atldb in the collector data
 * folder, attaches the IDC database, and sorts sessions into valid and invalid ones by their
 * metadata timestamps. It then derives one analysis interval and produces four result tables:
 * interface card, state durations, error counts and access points. Each table is filtered with
 * regular expressions and written through logDataTableResults under its own filename prefix. Later
 * queries read tables built by earlier ones, so the statement order matters. Each report has its
 * own try/catch, so one failing report is logged and the next still runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Intel.SUR.Common;
using AnalyzerTask;
using System.Data;


namespace WifiAnalyzer
{
    /// <summary>
    /// Analyzer task registered under ID. It keeps no state between runs; everything it builds
    /// lives in the SQLite connection opened inside Execute and is released when that connection is
    /// disposed.
    /// </summary>
    public class WifiAnalyzerTask : AnalyzerTaskBase
    {   
        #region Private members
 
        /// <summary>
        /// Maps the numeric authentication_algorithm codes from the AP counters to names through
        /// Enum.GetName. Inside this class the name resolves to this nested enum.
        /// </summary>
        private new enum _intel_wifi_authentification_algorithms
        {
            /// <summary>
            /// UNKNOWN is 0 and each later member is one higher, so OPEN is 1, WPA is 3, PSK is 4
            /// and RSNA_PSK is 7. Enum.GetName returns null for a code outside 0 to 7.
            /// </summary>
            UNKNOWN = 0,
            OPEN,
            SHARED_KEY_80211,
            WPA,
            PSK,
            WPA_NONE,
            RSNA,
            RSNA_PSK
        }

        /// <summary>
        /// Maps the numeric cypher_algorithm codes to names for the AP report, in the same way as
        /// the authentication enum.
        /// </summary>
        private new enum _intel_wifi_cypher_algorithms
        {
            /// <summary>
            /// Values run from 0 upward: NONE is 1, WEP40 is 2, TKIP is 3, CCMP is 4, WEP104 is 5,
            /// WPA_USE_GROUP is 6 and WEP is 7. An unlisted code maps to null.
            /// </summary>
            UNKNOWN = 0,
            NONE,
            WEP40,
            TKIP,
            CCMP,
            WEP104,
            WPA_USE_GROUP,
            WEP
        }
        #endregion

        /// <summary>
        /// Identifier passed to the base constructor. Other tasks can list it among their
        /// dependencies.
        /// </summary>
        public const string ID = "WifiAnalyzerTask";

        /// <summary>
        /// Only forwards the identifier, the dependency list and the optional parameter string to
        /// AnalyzerTaskBase. Nothing else needs setting up before Execute.
        /// </summary>
        public WifiAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {
            // empty
        }

        /// <summary>
        /// Runs every step on one DBQueryEngine connection. The session tables and the view must
        /// exist before any report query runs, because the reports join against them.
        /// </summary>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Declared outside the try so the finally block can dispose it. It stays null if the
            // constructor throws, which the null check handles.
            DBQueryEngine QueryEngine = null;
            
            try
            {
                // One engine serves the whole run. Tables created through it stay visible to every
                // later query on the same connection.
                QueryEngine = new DBQueryEngine();
                
                // The main database is the wifi.atldb file in the collector data location.
                // Unqualified table names in the queries below resolve against this connection.
                string dbFilePath = Path.Combine(options.CollectorDataLocation, "wifi.atldb");
                QueryEngine.InitDBConnection(dbFilePath, options.Logger);

                // Attach idc_database to get the session timestamps
                string attach_idc = "ATTACH '" + (options.IdcDatabaseFilename ?? "").Replace("'", "''") + "' AS IDC_DATABASE";
                // Doubling each single quote keeps a path that contains an apostrophe inside the
                // SQL string literal. A null filename is passed as an empty string instead of
                // causing a NullReferenceException.
                QueryEngine.RunQuery(attach_idc, null);

                #region Valid sessions determination

                // Holds one row per session that has all four timestamps and lasts more than 180
                // seconds. interval_sec stores the span in whole seconds.
                string qry_create_table_valid_session_ids = @"create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";

                // Subquery a counts non-null rows for the four time keys per session. Subquery b
                // pivots those key/value rows into four columns with max(case ...). numrows = 4
                // demands all four. strftime('%s') turns each UTC stamp into epoch seconds, so
                // open 10:00:00 with close 10:03:01 gives 181 and is kept, while close 10:03:00
                // gives 180 and is dropped. A null stamp makes the difference null, and the
                // comparison then fails.
                string qry_insert_into_table_valid_session_ids = @"insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,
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

                // CREATE TABLE without IF NOT EXISTS raises an error if the table is already
                // present, and the outer catch then ends the run before any report.
                QueryEngine.RunQuery(qry_create_table_valid_session_ids, null);
                QueryEngine.RunQuery(qry_insert_into_table_valid_session_ids, null);

                #endregion

                #region All sessions determination
                // Every session goes here, whatever its validity. It feeds only the
                // analysis_interval view.
                string qry_create_temp_table_all_session_ids = @"create table tmp_all_session_ids
                                                        (
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime
                                                        )";


                // Pivots db_meta_data with no key or null filter. A session missing a key gets
                // null in that column, and the raw text values are stored without passing through
                // datetime().
                string qry_insert_into_table_all_session_ids = @"insert into tmp_all_session_ids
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

                // Must run before the view is created and queried, since the view reads from this
                // table each time it is used.
                QueryEngine.RunQuery(qry_create_temp_table_all_session_ids, null);
                QueryEngine.RunQuery(qry_insert_into_table_all_session_ids, null);

                #endregion

                #region Analysis interval table

                // Takes the earliest open and the latest close UTC stamp across all sessions. It
                // then joins back to find the local open time of the session that opened first and
                // the local close time of the session that closed last. Example: A opens 08:00 and
                // closes 09:00, B opens 10:00 and closes 12:00, so the interval is 08:00–12:00 UTC
                // with A's local open and B's local close. LIMIT 1 keeps one row when several
                // sessions share those stamps.
                string qry_create_view_analysis_interval = @"create view analysis_interval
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

                // As a view, analysis_interval is re-evaluated on every query. If it yields no
                // row, every later CROSS JOIN with it yields no rows either.
                QueryEngine.RunQuery(qry_create_view_analysis_interval, null);
                #endregion

                #region Invalid session determination

                // Stores rejected sessions together with the reason. The analysis open and close
                // columns come from the span of the valid sessions, not from analysis_interval.
                String qry_create_table_invalid_session_ids = @"create table invalid_session_ids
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

                // The source is IDC_DATABASE.db_meta_data, not the local copy. Any session there
                // that is missing from valid_session_ids ends up in this table. The case
                // expression checks a missing UTC stamp first, then a negative span, then a span
                // of 180 seconds or less. The first match sets the reason.
                string qry_insert_into_invalid_session = @"insert into invalid_session_ids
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

                // Must run after valid_session_ids is filled, because the insert excludes those
                // ids with NOT IN. The cross-joined aggregate always returns one row, with nulls
                // if no session is valid. The CASE has no ELSE, so a session rejected with a span
                // above 180 seconds gets a null reason.
                QueryEngine.RunQuery(qry_create_table_invalid_session_ids, null);
                QueryEngine.RunQuery(qry_insert_into_invalid_session, null);
                #endregion

                #region All session determination
                // Combines valid and invalid sessions in one table. Each row repeats the single
                // analysis_interval row and carries is_valid as the text 'valid' or 'invalid'.
                string qry_create_table_all_session_ids = @"create table all_session_ids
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
                
                // Cross joining with the one-row view copies the interval columns onto each
                // invalid session. If the view is empty, nothing is inserted.
                string qry_insert_into_table_invalid_session_id = @"insert into all_session_ids
                                                            select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                            open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'invalid' as is_valid,reason from
                                                            ( 
                                                            invalid_session_ids
                                                            cross join 
                                                            analysis_interval
                                                            )";
                
                // Valid sessions get an empty-string reason instead of null.
                string qry_insert_into_table_valid_session_id = @"insert into all_session_ids
                                                        select interval_start_utc,interval_end_utc,interval_start_local,interval_end_local,session_id,
                                                        open_time_utc,close_time_utc,open_time_local,close_time_local,interval_sec,'valid','' from
                                                        ( 
                                                        valid_session_ids
                                                        cross join 
                                                        analysis_interval
                                                        )";
                
                // The table must exist before both inserts. Invalid rows are inserted first, then
                // valid ones.
                QueryEngine.RunQuery(qry_create_table_all_session_ids, null);
                QueryEngine.RunQuery(qry_insert_into_table_invalid_session_id, null);
                QueryEngine.RunQuery(qry_insert_into_table_valid_session_id, null);

                #endregion

                #region Check for invalid data in WIFI state and AP inputs

                // COUNT(*) always returns exactly one row, so Rows[0] is safe to read later. A
                // null value fails NOT IN and is not counted. SCANNING is not in this list, so any
                // SCANNING state sample makes the count nonzero.
                string qry_invalid_rows_wifi = @"select 
                                        count(*) as no_of_rows
                                        from input_libraries a 
										inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
                                        inner join counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
                                        where a.name = 'WIFI' and b.input_description='NET:WIFI:INTERFACE:STATE::' 
										and c.value not in ('IDLE','CONNECTING','AUTHENTICATING','CONNECTED','DISCONNECTING','DISCONNECTED','UNAVAILABLE','FAILED','DISABLED')";

                DataTable invalid_rows_wifi = new DataTable();
                // Fetched once, outside the per-report try blocks. The state and AP reports both
                // read this count, and a failure here goes to the outer catch and skips all four
                // reports.
                invalid_rows_wifi = QueryEngine.RetrieveTableData(qry_invalid_rows_wifi);
                #endregion

                #region WI-FI   

                // FilenamePrefix is set before the try so the catch message can append it. Prefix
                // and DirectoryPath are filled only on the success path.
                LogQueryResultsConfig logQueryResultsConfigWifi = new LogQueryResultsConfig();
                logQueryResultsConfigWifi.FilenamePrefix = "V8WIFICARD";
                
                try
                {
                    // Finds, for each distinct interface-name value, its earliest measurement time
                    // across all_session_ids, which takes in both valid and invalid sessions. The
                    // WHERE clause already fixes input_description, so interface_card is simply
                    // c.value. The extra join to db_meta_data multiplies rows, but MIN is not
                    // changed by duplicates. In a verbatim string the backslash stays a literal
                    // character.
                    String qry_create_wifi_card = @"select strftime('%Y-%m-%d %H:%M:%S',f.interval_start_utc) as interval_start_utc,
                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_end_utc) as interval_end_utc,
                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_start_local) as interval_start_local,
                                        strftime('%Y-%m-%d %H:%M:%S',f.interval_end_local) as interval_end_local,
                                        min( datetime( c.measurement_time) ) as dt,
                                        case when b.input_description ='NET:WIFI:AP:CONNECTED\INTERFACE_NAME::' then c.value end  AS interface_card 
                                        from input_libraries a inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
                                        inner join counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID inner join db_meta_data d on d.SESSION_ID=c.SESSION_ID
                                        inner join all_session_ids e on e.session_id= c.session_id 
                                        cross join analysis_interval f where a.name = 'WIFI' and b.input_description='NET:WIFI:AP:CONNECTED\INTERFACE_NAME::' 
                                        group by  f.interval_start_utc, f.interval_end_utc, f.interval_start_local, f.interval_end_local, interface_card";

                    DataTable dt_wifi_card = new DataTable();
                    dt_wifi_card = QueryEngine.RetrieveTableData(qry_create_wifi_card);
                    // Walks backward so that removing a row never shifts the index of a row still
                    // to be visited. AcceptChanges after the loop then drops any rows that are
                    // only marked deleted.
                    for (int i = dt_wifi_card.Rows.Count - 1; i >= 0; i-- )
                    {
                        // The first pattern accepts six colon-separated pairs of letters or
                        // digits, such as 00:1A:2B:3C:4D:5E. The second accepts five runs joined
                        // by exactly four hyphens, the shape of a GUID.
                        Boolean match_mac_address = Regex.IsMatch(dt_wifi_card.Rows[i]["interface_card"].ToString(), "^[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}$") || Regex.IsMatch(dt_wifi_card.Rows[i]["interface_card"].ToString(), "^[a-zA-Z0-9]*-[a-zA-Z0-9]*-[A-Za-z0-9]*-[a-zA-z0-9]*-[a-zA-Z0-9]*$");
                        // The negated conjunction amounts to: delete when the value matches either
                        // pattern, equals one of the nine listed states, or is DISABLED. So
                        // 00:11:22:33:44:55 and CONNECTED are removed. Wi-Fi has only one hyphen,
                        // matches neither pattern and is kept.
                        if (!(!match_mac_address && !(dt_wifi_card.Rows[i]["interface_card"].ToString() == "IDLE")
                            && !(dt_wifi_card.Rows[i]["interface_card"].ToString() == "SCANNING")
                            && !(dt_wifi_card.Rows[i]["interface_card"].ToString() == "CONNECTING")
                            && !(dt_wifi_card.Rows[i]["interface_card"].ToString() == "AUTHENTICATING")
                            && !(dt_wifi_card.Rows[i]["interface_card"].ToString() == "CONNECTED")
                            && !(dt_wifi_card.Rows[i]["interface_card"].ToString() == "DISCONNECTING")
                            && !(dt_wifi_card.Rows[i]["interface_card"].ToString() == "DISCONNECTED")
                            && !(dt_wifi_card.Rows[i]["interface_card"].ToString() == "UNAVAILABLE")
                            && !(dt_wifi_card.Rows[i]["interface_card"].ToString() == "FAILED"))
                            || dt_wifi_card.Rows[i]["interface_card"].ToString() == "DISABLED")
                        {
                            dt_wifi_card.Rows[i].Delete();
                        }
                    }
                    // Commits the deletions so the logged table contains only the surviving rows.
                    dt_wifi_card.AcceptChanges();

                    // The system GUID becomes the file prefix and the collector data location the
                    // output directory, the same for every report.
                    logQueryResultsConfigWifi.Prefix = options.SystemGuid;
                    logQueryResultsConfigWifi.DirectoryPath = options.CollectorDataLocation;
                    QueryEngine.logDataTableResults(logQueryResultsConfigWifi, dt_wifi_card);
                }
                catch (Exception e)
                {
                    // The exception text is followed directly by the filename prefix. Execution
                    // continues with the state report.
                    LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.Unknown, "Exception while running WiFi card: " + e.ToString() + logQueryResultsConfigWifi.FilenamePrefix, "");
                }

                LogQueryResultsConfig logQueryResultsConfigWifiState = new LogQueryResultsConfig();
                logQueryResultsConfigWifiState.FilenamePrefix = "V8_2_WIFISTATE";
                
                try
                {
                    // Merges state samples, marked datatype 1, with boundary markers, marked
                    // datatype 0, into one list. Ordering it later lets each state's duration end
                    // at the next entry.
                    String qry_create_table_wifi_state_summary = @"create table tmp_wifi_state_summary (measurement_time datetime, wifi_state varchar(255), session_id int, datatype int);";

                    // Copies every WIFI interface state sample from valid sessions with datatype
                    // 1. The state text is the counter value.
                    String qry_insert_into_wifi_state_summary_square_wo_square = @"insert into tmp_wifi_state_summary 
																				SELECT  c.measurement_time, 
																						c.value as state,
																						c.session_id,
																						1 as datatype
																				from input_libraries a 
																				inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
																				inner join counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
																				inner join valid_session_ids d on b.session_id = d.session_id 
																				where a.name = 'WIFI' and b.input_description ='NET:WIFI:INTERFACE:STATE::' 
																				order by c.measurement_time;";

                    // Adds power up and down events as datatype 0 rows whose state column holds
                    // the input description. GROUP BY measurement_time collapses events at the
                    // same instant into one row, with SQLite taking the other columns from one row
                    // of the group.
                    String qry_insert_into_wifi_state_summary_feature_wo_square = @"insert into tmp_wifi_state_summary 
																				SELECT  c.measurement_time, 
																						b.input_description as state,
																						c.session_id,
																						0 as datatype
																				from input_libraries a 
																				inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
																				inner join counters_ULL_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
																				inner join valid_session_ids d on b.session_id = d.session_id 
																				where a.name = 'SYSTEMPOWERSTAT' and b.input_description in ('OS:::SSTATE_UP::','OS:::SSTATE_DOWN::')
																				group by c.measurement_time 
																				order by c.measurement_time;";

                    // Adds one CLOSE_TIME marker per valid session that has WIFI state samples,
                    // timed at its CLOSE_TIME_LOCAL value. Grouping by key and session collapses
                    // the rows multiplied by the counter join into one marker.
                    String qry_insert_into_wifi_state_summary_feature_wo_square_disabled = @"insert into tmp_wifi_state_summary 
																				SELECT  e.value, 
																						'CLOSE_TIME' as state,
																						e.session_id,
																						0 as datatype
																				from input_libraries a
																				inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
																				inner join counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
																				inner join valid_session_ids d on a.session_id = d.session_id 
																				inner join DB_META_DATA e on e.session_id = d.session_id
																				where e.key IN ('CLOSE_TIME_LOCAL') and a.name = 'WIFI' and b.input_description ='NET:WIFI:INTERFACE:STATE::' 
																				group by e.key, e.session_id
																				order by e.key;";

                    // All three inserts must finish before the final copy, because that copy sorts
                    // their combined rows.
                    QueryEngine.RunQuery(qry_create_table_wifi_state_summary, null);
                    QueryEngine.RunQuery(qry_insert_into_wifi_state_summary_square_wo_square, null);
                    QueryEngine.RunQuery(qry_insert_into_wifi_state_summary_feature_wo_square, null);
                    QueryEngine.RunQuery(qry_insert_into_wifi_state_summary_feature_wo_square_disabled, null);

                    // Same columns as the temporary table. It exists so rows can be reinserted in
                    // time order.
                    String qry_create_table_wifi_state_summary_final = @"create table wifi_state_summary (measurement_time datetime, wifi_state varchar(255), session_id int, datatype int);";

                    // Rows are inserted ordered by time, then datatype, so rowids follow that
                    // order, and at equal times a marker (0) comes before a state (1). The
                    // duration queries pair rowid n with rowid n+1 and depend on this order.
                    String qry_insert_into_wifi_state_summary_final = @"insert into wifi_state_summary 
																		SELECT  measurement_time, 
																				wifi_state,
																				session_id,
																				datatype
																		from tmp_wifi_state_summary a 
																		order by a.measurement_time asc, a.datatype asc;";

                    QueryEngine.RunQuery(qry_create_table_wifi_state_summary_final, null);
                    QueryEngine.RunQuery(qry_insert_into_wifi_state_summary_final, null);

                    // Any state value outside the allowed list suppresses the whole state report
                    // and logs an error instead.
                    if (Convert.ToInt32(invalid_rows_wifi.Rows[0]["no_of_rows"]) > 0)
                    {
                        LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.Unknown, "Wifi state contains invalid data", "");
                    }
                    else
                    {
                        // Each state row is paired with the next rowid in the same session. Its
                        // duration in milliseconds is the julianday difference times 86400000, so
                        // 10:00:00.000 followed by 10:00:02.500 gives 2500. The last row of a
                        // session has no partner and falls back to interval_end_local minus its
                        // own time. Only datatype 1 rows are reported, but markers still end the
                        // preceding state. %f keeps milliseconds in ts.
                        string strqry= @"select 
									strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc,
									strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc,
									strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local,
									strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local,
									strftime('%Y-%m-%d %H:%M:%f',ts) as ts,
									wifi_state,
									duration
									from
									(
										select 
											a.wifi_state,
											a.measurement_time as ts,
											d.interval_start_utc,
											d.interval_end_utc,
											d.interval_start_local,
											d.interval_end_local,
                      IFNULL(CAST((julianday(b.measurement_time) - julianday(a.measurement_time))*(86400000) as integer), CAST((julianday(d.interval_end_local) - julianday(a.measurement_time))*(86400000) as integer)) as duration
										from
										(
											select rowid as row_num, session_id, measurement_time, wifi_state, datatype from wifi_state_summary order by measurement_time asc
										) a
										left join
										(
											select rowid as row_num, session_id, measurement_time, wifi_state, datatype from wifi_state_summary order by measurement_time asc
										) b
										on
											a.row_num + 1 = b.row_num
										and
											a.session_id = b.session_id
										inner join
											valid_session_ids c
										on
											a.session_id = c.session_id
									    cross join
									        analysis_interval d
										where 
											a.datatype != 0
									) a
									order by 
										ts asc;";

                        DataTable dt_wifi_state = new DataTable();
                        dt_wifi_state = QueryEngine.RetrieveTableData(strqry);

                        // Removes rows whose state text looks like a MAC address or a GUID. All
                        // other rows are kept in ts order.
                        for (int i = dt_wifi_state.Rows.Count - 1; i >= 0; i--)
                        {
                            Boolean match_mac_address = Regex.IsMatch(dt_wifi_state.Rows[i]["wifi_state"].ToString(), "^[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}$") || Regex.IsMatch(dt_wifi_state.Rows[i]["wifi_state"].ToString(), "^[a-zA-Z0-9]*-[a-zA-Z0-9]*-[A-Za-z0-9]*-[a-zA-z0-9]*-[a-zA-Z0-9]*$");
                            if(match_mac_address)
                            {
                                dt_wifi_state.Rows[i].Delete();
                            }
                        }
                        // Commits the deletions before logging. The output has no CLOSE_TIME or
                        // power-event rows, since those were filtered out in SQL.
                        dt_wifi_state.AcceptChanges();

                        logQueryResultsConfigWifiState.Prefix = options.SystemGuid;
                        logQueryResultsConfigWifiState.DirectoryPath = options.CollectorDataLocation;
                        QueryEngine.logDataTableResults(logQueryResultsConfigWifiState, dt_wifi_state);
                    }
                }
                catch (Exception e)
                {
                    // A failure here can leave wifi_state_summary missing or partly filled, which
                    // the AP report below also reads.
                    LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.Unknown, "Exception while running WiFi state: " + e.ToString() + logQueryResultsConfigWifiState.FilenamePrefix, "");
                }

                LogQueryResultsConfig logQueryResultsConfigWifiError = new LogQueryResultsConfig();
                logQueryResultsConfigWifiError.FilenamePrefix = "V8WIFIERROR";

                try
                {
                    // The columns have no declared types, which SQLite allows. Values keep
                    // whatever type the insert supplies.
                    string qry_create_table_wifi_error_summary = @"create table wifi_error_summary(session_id,dt, error_string, ap_id, cnt_errors)";

                    // Reads directly from the attached IDC database. Each error is joined to the
                    // BSSID last sampled at or before it in its session. substr(value,10,8) takes
                    // characters 10–17 of the BSSID, so aa:bb:cc:dd:ee:ff yields dd:ee:ff. Counts
                    // are grouped per day, error text and that suffix. The dt value is the one
                    // SQLite picks from the group.
                    string qry_inserting_into_error_summary = @"insert into wifi_error_summary SELECT c.session_id,(c.measurement_time) as dt, c.value as error_string, 
                        substr(e.value,10,8) as ap, count(*) as error_count from IDC_DATABASE.input_libraries a inner join IDC_DATABASE.inputs b 
                        on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID inner join IDC_DATABASE.inputs d on a.ID_INPUT_LIBRARY = d.ID_INPUT_LIBRARY 
                        and a.SESSION_ID = d.SESSION_ID inner join IDC_DATABASE.counters_STRING_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and c.SESSION_ID = b.SESSION_ID 
                        inner join IDC_DATABASE.counters_STRING_TIME_DATA e on d.ID_INPUT = e.ID_INPUT and e.SESSION_ID = d.SESSION_ID 
                        where a.name = 'WIFI' and b.input_description ='NET:WIFI:INTERFACE:ERROR::' and d.input_description = 'NET:WIFI:AP:CONNECTED\BSSID::' 
                        and e.measurement_time = (select max(f.measurement_time) from IDC_DATABASE.counters_STRING_TIME_DATA f where f.ID_INPUT = d.ID_INPUT and f.SESSION_ID = d.SESSION_ID and f.measurement_time <= c.measurement_time)
                        group by date(c.measurement_time), c.value, substr(e.value,10,8) order by c.measurement_time";

                    // The table is created and filled from the attached database before the report
                    // query joins it with the local session tables.
                    QueryEngine.RunQuery(qry_create_table_wifi_error_summary, null);
                    QueryEngine.RunQuery(qry_inserting_into_error_summary, null);

                    // Only rows from valid sessions survive the inner join. Cross joining the
                    // one-row view adds the interval columns, and ts drops the fractional seconds.
                    string qry_retrieving_error_summary = @"select strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc,
                        strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc,
                        strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local,
                        strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local, 
                        strftime('%Y-%m-%d %H:%M:%S',dt) as ts, error_string, ap_id, cnt_errors from wifi_error_summary a inner join valid_session_ids c on a.session_id=c.session_id cross join analysis_interval";

                    DataTable dt_error_summary = new DataTable();
                    dt_error_summary = QueryEngine.RetrieveTableData(qry_retrieving_error_summary);
                    // Backward walk so deletions do not disturb the indexes still to be visited.
                    // Deleted rows are committed after the loop.
                    for (int i = dt_error_summary.Rows.Count - 1; i >= 0; i--)
                    {
                        Boolean match_mac_address = Regex.IsMatch(dt_error_summary.Rows[i]["error_string"].ToString(), "^[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}$") || Regex.IsMatch(dt_error_summary.Rows[i]["error_string"].ToString(), "^[a-zA-Z0-9]*-[a-zA-Z0-9]*-[A-Za-z0-9]*-[a-zA-z0-9]*-[a-zA-Z0-9]*$");
                        // A kept ap_id must be exactly three colon-separated pairs, such as
                        // dd:ee:ff. A null ap_id becomes an empty string through DBNull.ToString
                        // and fails the test.
                        Boolean matchErrorToMacAddress = Regex.IsMatch(dt_error_summary.Rows[i]["ap_id"].ToString(), "^[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}$");

                        // A row is dropped when its error text looks like a MAC address or a GUID,
                        // or when its AP suffix has the wrong shape.
                        if (match_mac_address || !matchErrorToMacAddress)
                        {
                            dt_error_summary.Rows[i].Delete();
                        }
                    }
                    dt_error_summary.AcceptChanges();

                    logQueryResultsConfigWifiError.Prefix = options.SystemGuid;
                    logQueryResultsConfigWifiError.DirectoryPath = options.CollectorDataLocation;
                    QueryEngine.logDataTableResults(logQueryResultsConfigWifiError, dt_error_summary);
                }
                catch (Exception e)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.Unknown, "Exception while running WiFi error: " + e.ToString() + logQueryResultsConfigWifiError.FilenamePrefix, "");
                }

                LogQueryResultsConfig logQueryResultsConfigWifiAP = new LogQueryResultsConfig();
                logQueryResultsConfigWifiAP.FilenamePrefix = "V8WIFIAP";

                try
                {
                    // Uses the same invalid-state count as the state report, so both reports are
                    // skipped together.
                    if (Convert.ToInt32(invalid_rows_wifi.Rows[0]["no_of_rows"]) > 0)
                    {
                        LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.Unknown, "Wifi ap contains invalid data", "");
                    }
                    else
                    {
                        // Column order must match the insert, which supplies i.* followed by the
                        // duration column. ap_id holds the first eight BSSID characters and
                        // full_ap_id the whole BSSID.
                        String qry_table_wifi_ap_summary = @"CREATE TABLE wifi_ap_summary (
																interval_start_utc datetime,
																interval_end_utc datetime,
																interval_start_local datetime,
																interval_end_local datetime, 
																ts datetime, 
																wifi_state varchar(255), 
																ap_id varchar(20),
																full_ap_id varchar(50), 
																security int, 
																link_speed int, 
																cypher_algorithm int, 
																authentication_algorithm int, 
																rss int, 
																duration int);";

                        // Subquery a reads the numeric AP counters, b the BSSID strings and d the
                        // CONNECTED state samples. The inner joins keep only timestamps where all
                        // three exist in the same session, and grouping by time and session pivots
                        // them into one row. Subquery o computes seconds from each
                        // wifi_state_summary row to the next rowid, or to close_time_local for the
                        // last one. The match is on the timestamp truncated to seconds plus the
                        // state. In the IN list, % in LEVEL:%: is a literal character.
                        String qry_inserting_into_wifi_ap_summary = @"insert into wifi_ap_summary
						select i.*,o.duration as duration 
                        from (select strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc,
                        strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc,
                        strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local,
                        strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local, 
                        strftime('%Y-%m-%d %H:%M:%f',a.measurement_time) as ts, max(case when d.input_description = 'NET:WIFI:INTERFACE:STATE::' then d.value else '' end) as wifi_state,
                        max(case when b.input_description = 'NET:WIFI:AP:CONNECTED\BSSID::' then substr(b.value,1,8) else '' end) as ap_id, 
						max(case when b.input_description = 'NET:WIFI:AP:CONNECTED\BSSID::' then b.value else '' end) as full_ap_id,
                        max(case when a.input_description = 'NET:WIFI:AP:CONNECTED\SECURITY::' then a.value else 0 end) as security, 
                        max(case when a.input_description = 'NET:WIFI:AP:CONNECTED\LINK_SPEED:Kbps:' then a.value else  0 end ) as link_speed, 
                        max(case when a.input_description = 'NET:WIFI:AP:CONNECTED\CYPHER_ALGORITHM::' then a.value else 0 end ) as cypher_algorithm, 
                        max(case when a.input_description = 'NET:WIFI:AP:CONNECTED\AUTHENTICATION_ALGORITHM::' then a.value else 0 end) as authentication_algorithm, 
                        max(case when a.input_description = 'NET:WIFI:AP:CONNECTED\LEVEL:%:' then a.value else 0 end) as rss 
                        from 
				    		(select a.SESSION_ID, c.measurement_time, b.input_description, c.value from input_libraries a 
				    		inner join 
				    			inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
				    		inner join 
				    			counters_ULL_TIME_DATA c on b.ID_INPUT = c.ID_INPUT and b.SESSION_ID = c.SESSION_ID 
				    		where a.name = 'WIFI' and b.input_description in ('NET:WIFI:AP:CONNECTED\CYPHER_ALGORITHM::', 'NET:WIFI:AP:CONNECTED\AUTHENTICATION_ALGORITHM::', 'NET:WIFI:AP:CONNECTED\SECURITY::', 'NET:WIFI:AP:CONNECTED\LEVEL:%:', 'NET:WIFI:AP:CONNECTED\LINK_SPEED:Kbps:')) a 
				    		inner join 
				    		(select a.SESSION_ID, d.measurement_time, b.input_description,d.value from input_libraries a inner join inputs b 
				    			on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID inner join  counters_STRING_TIME_DATA d 
				    			on b.ID_INPUT = d.ID_INPUT and b.SESSION_ID = d.SESSION_ID 
				    			where b.input_description in ('NET:WIFI:AP:CONNECTED\BSSID::')) b 
				    		on a.measurement_time = b.measurement_time and a.SESSION_ID = b.SESSION_ID 
				    		inner join
				    		(select a.SESSION_ID, d.measurement_time, b.input_description, d.value 
				    			from input_libraries a inner join inputs b on a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY and a.SESSION_ID = b.SESSION_ID 
				    			inner join counters_STRING_TIME_DATA d on b.ID_INPUT = d.ID_INPUT and b.SESSION_ID = d.SESSION_ID 
				    			where b.input_description in ('NET:WIFI:INTERFACE:STATE::') and value='CONNECTED') d 
				    		on a.measurement_time = d.measurement_time and a.SESSION_ID = d.SESSION_ID 
				    		inner join valid_session_ids c  on c.session_id = d.session_id  cross join analysis_interval
				    		group by a.measurement_time, a.SESSION_ID) i 
				    		inner join
				    		(select 
				    		d.interval_start_utc,
                            d.interval_end_utc,
                            d.interval_start_local,
                            d.interval_end_local,
				    			a.measurement_time as ts,a.wifi_state,
				    		IFNULL(strftime('%s', datetime(b.measurement_time)) - strftime( '%s', datetime(a.measurement_time)),strftime('%s', datetime(c.close_time_local)) - strftime( '%s', datetime(a.measurement_time))) as duration 
				    			from 
				    			(select rowid as row_num,session_id,measurement_time, wifi_state from wifi_state_summary order by measurement_time asc) a 
				    			left join 
				    			(select rowid as row_num, session_id,measurement_time, wifi_state  from wifi_state_summary order by measurement_time asc) b 
				    			on a.row_num + 1 = b.row_num 
				    			inner join valid_session_ids c on a.session_id=c.session_id cross join analysis_interval d) o 
				    		on strftime('%Y-%m-%d %H:%M:%S',i.ts)= strftime('%Y-%m-%d %H:%M:%S',o.ts) and i.wifi_state=o.wifi_state;";

                        // wifi_state_summary must already exist from the state section. Without it
                        // this insert fails and the catch below logs the error.
                        QueryEngine.RunQuery(qry_table_wifi_ap_summary, null);
                        QueryEngine.RunQuery(qry_inserting_into_wifi_ap_summary, null);

                        // Appends @n to the eight-character ap_id, where n counts distinct full
                        // BSSIDs with that prefix seen on the same day up to this row's time.
                        // Example: aa:bb:cc:11:22:33 appears first, giving aa:bb:cc@1; once
                        // aa:bb:cc:44:55:66 appears, later rows become aa:bb:cc@2.
                        String qry_retrieving_qry_wifi_ap_summary = @"select strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc,
									strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc,
									strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local,
									strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local, 
									strftime('%Y-%m-%d %H:%M:%f',ts) as ts,
									wifi_state,
									ap_id||'@'||(select count(distinct full_ap_id) from wifi_ap_summary t2 where t2.ts <= t1.ts and date(t2.ts)=date(t1.ts) and t2.ap_id=t1.ap_id) as ap_id,
									security, 
									link_speed, 
									cypher_algorithm, 
									authentication_algorithm, 
									rss, 
									duration
									from wifi_ap_summary t1
									order by ts ;";

                        DataTable dt_wifi_ap_summary = new DataTable();
                        dt_wifi_ap_summary = QueryEngine.RetrieveTableData(qry_retrieving_qry_wifi_ap_summary);
                        // Keeps only ap_id values of the form xx:xx:xx@d with a single digit. A
                        // count of 10 or more has two digits and the row is removed.
                        for (int i = dt_wifi_ap_summary.Rows.Count - 1; i >= 0; i--)
                        {
                            Boolean match_mac_address = Regex.IsMatch(dt_wifi_ap_summary.Rows[i]["ap_id"].ToString(), "^[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}:[a-zA-Z0-9]{2}@[0-9]$");
                            if (!match_mac_address)
                            {
                                dt_wifi_ap_summary.Rows[i].Delete();
                            }
                        }
                        dt_wifi_ap_summary.AcceptChanges();

                        // Adds text columns for the names, because the numeric code columns are
                        // removed before logging.
                        dt_wifi_ap_summary.Columns.Add("Cypher Algorithm");
                        dt_wifi_ap_summary.Columns.Add("Authentication Algorithm");

                        // Enum.GetName turns each code into its name, so cypher 4 gives CCMP and
                        // authentication 7 gives RSNA_PSK. A code with no matching member leaves
                        // the cell null.
                        foreach (DataRow row in dt_wifi_ap_summary.Rows)
                        {
                            row["Cypher Algorithm"] = Enum.GetName(typeof(_intel_wifi_cypher_algorithms), row["cypher_algorithm"]);
                            row["Authentication Algorithm"] = Enum.GetName(typeof(_intel_wifi_authentification_algorithms), row["authentication_algorithm"]);
                        }

                        // Drops the numeric code columns and duration, so the logged table carries
                        // only the named algorithm columns.
                        dt_wifi_ap_summary.Columns.Remove("cypher_algorithm");
                        dt_wifi_ap_summary.Columns.Remove("authentication_algorithm");
                        dt_wifi_ap_summary.Columns.Remove("duration");

                        // Fixes the output column order. The lookup by wifi_State still finds
                        // wifi_state, because a DataColumnCollection falls back to a
                        // case-insensitive name match.
                        dt_wifi_ap_summary.Columns["interval_start_utc"].SetOrdinal(0);
                        dt_wifi_ap_summary.Columns["interval_end_utc"].SetOrdinal(1);
                        dt_wifi_ap_summary.Columns["interval_start_local"].SetOrdinal(2);
                        dt_wifi_ap_summary.Columns["interval_end_local"].SetOrdinal(3);
                        dt_wifi_ap_summary.Columns["ts"].SetOrdinal(4);
                        dt_wifi_ap_summary.Columns["wifi_State"].SetOrdinal(5);
                        dt_wifi_ap_summary.Columns["ap_id"].SetOrdinal(6);
                        dt_wifi_ap_summary.Columns["security"].SetOrdinal(7);
                        dt_wifi_ap_summary.Columns["link_speed"].SetOrdinal(8);
                        dt_wifi_ap_summary.Columns["Cypher Algorithm"].SetOrdinal(9);
                        dt_wifi_ap_summary.Columns["Authentication Algorithm"].SetOrdinal(10);
                        dt_wifi_ap_summary.Columns["rss"].SetOrdinal(11);

                        logQueryResultsConfigWifiAP.Prefix = options.SystemGuid;
                        logQueryResultsConfigWifiAP.DirectoryPath = options.CollectorDataLocation;
                        // Written with the V8WIFIAP prefix into the same directory as the other
                        // reports.
                        QueryEngine.logDataTableResults(logQueryResultsConfigWifiAP, dt_wifi_ap_summary);
                    }
                }
                catch (Exception e)
                {
                    LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.Unknown, "Exception while running WiFi AP: " + e.ToString() + logQueryResultsConfigWifiAP.FilenamePrefix, "");
                }
                #endregion
            }
            catch (Exception e)
            {
                // Catches failures outside the per-report blocks, such as opening the database,
                // attaching, building the session tables or counting invalid rows. Any such
                // failure skips every report not yet written.
                LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.Unknown, "Exception while running WiFi analyzer task: " + e.ToString(), "");
            }
            finally
            {
                // Runs whether or not an exception occurred. QueryEngine is null only if its
                // constructor threw.
                if (QueryEngine != null)
                {
                    QueryEngine.Dispose();
                }
            }
        }
    }
}
