/*
 * Builds a per-program usage report from telemetry stored in SQLite. Execute opens the collector's
 * process database and attaches the telemetry database. It then creates a table of valid sessions,
 * a table of every session's times and a view of the overall time span, in that order, because the
 * final query reads all three. That query turns each process sample's counters into one row, keeps
 * only valid sessions, and sums the samples per session, program name and version. Each result row
 * then gets the description and publisher of its program file, and the table is written out as a
 * report; any exception is logged instead.
 */
namespace ProcessAnalyzer
{
    using AnalyzerTask;
    using Intel.SUR.Common;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Analyzer task that summarizes per-process resource usage
    /// </summary>
    public class ProcessAnalyzerTask : AnalyzerTaskBase
    {
        /// <summary>
        /// ID string for instance of AnalyzerTask
        /// </summary>
        public const string ID = "ProcessAnalyzerTask";

        /// <summary>
        /// Initializes a new instance of the ProcessAnalyzerTask class
        /// </summary>
        /// <param name="dependencies">Dependencies</param>
        /// <param name="paramString">Parameter String</param>
        public ProcessAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {
        }

        /// <summary>
        /// Method to run analyzer task for this dll
        /// </summary>
        /// <param name="options">execution options</param>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Declared outside the try so the finally block can dispose it. It is still null there
            // only if the constructor itself threw.
            DBQueryEngine dbConnection = null;
            try
            {
                dbConnection = new DBQueryEngine();
                // The process database lives in the collector data folder, and the report is later
                // written to the same folder. The helper tables and the view created below are
                // made through this connection.
                string dbFilename = Path.Combine(options.CollectorDataLocation, "Process.atldb");
                dbConnection.InitDBConnection(dbFilename, options.Logger);
                // A null filename becomes an empty string so Replace is never called on null. Each
                // single quote is doubled so a path such as C:\Bob's\data stays inside the SQL
                // string literal instead of ending it early.
                string idcDatabseAttachCmd = "ATTACH '" + (options.IdcDatabaseFilename ?? string.Empty).Replace("'", "''") + "' AS IDC_DATABASE";
                // The attach must run before the main query, which reads input_libraries, inputs
                // and the three counters tables through the IDC_DATABASE prefix.
                dbConnection.RunQuery(idcDatabseAttachCmd);
                //// this table is needed to get the session opentime and closetimes
                string cmdCreateTableValidSessionIds = @"create table valid_session_ids (session_id int,open_time_utc datetime,close_time_utc datetime,open_time_local datetime,close_time_local datetime,interval_sec int)";
                // Subquery a counts, per session, the non-null rows among the four open and close
                // keys; numrows = 4 keeps only sessions with all four. A session that stores any
                // of these keys twice counts more than four rows and is dropped as well. Subquery
                // b turns the key/value rows into one row per session with the four times as
                // columns, using max(case ...). interval_sec must exceed 180 seconds: an open at
                // 10:00:00 and a close at 10:03:00 give 180 and are excluded, while a close at
                // 10:03:01 gives 181 and is kept.
                string cmdInsertIntoTableValidSessionIds = @"insert into valid_session_ids select b.session_id,b.open_time_utc,b.close_time_utc,b.open_time_local,b.close_time_local,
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
                // The table must exist before the insert. It must also be filled before the main
                // query, which inner joins it and so drops samples from every session not listed
                // here.
                dbConnection.RunQuery(cmdCreateTableValidSessionIds);
                dbConnection.RunQuery(cmdInsertIntoTableValidSessionIds);
                // Unlike valid_session_ids, this table holds every session in db_meta_data, with
                // no count or duration filter. A session missing a key gets null in that column.
                string cmdCreateTmpTableAllSessionsIds = @"create table tmp_all_session_ids
                                                        (
                                                        	session_id int,
                                                        	open_time_utc datetime,
                                                        	close_time_utc datetime,
                                                        	open_time_local datetime,
                                                        	close_time_local datetime
                                                        )";
                // Values are copied as the stored text, without datetime(), so the min and max in
                // the view compare these strings as text.
                string cmdInsertTmpTableAllSessionsIds = @"insert into tmp_all_session_ids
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
                // Create and fill this table before the view is queried, because the view reads
                // its contents.
                dbConnection.RunQuery(cmdCreateTmpTableAllSessionsIds);
                dbConnection.RunQuery(cmdInsertTmpTableAllSessionsIds);
                // Subquery a takes the earliest open and the latest close over all sessions. The
                // two joins find the sessions holding those exact values, so the local start comes
                // from the first-opened session and the local end from the last-closed one.
                // Several sessions can share the same earliest open or latest close, which yields
                // several rows, and limit 1 keeps one of them. If no session has an open time, the
                // min is null, nothing joins, and the view is empty.
                string cmdInsertAnalysisIntervalView = @"create view analysis_interval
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
                // SQLite does not store a view's rows; the view is evaluated each time the main
                // query reads it, so it reflects the table as it is then.
                dbConnection.RunQuery(cmdInsertAnalysisIntervalView);
                DataTable resultsTable = new DataTable();
                // Subquery b holds each sample's string counters (file name, executable name,
                // version). Subqueries a and d hold the integer and double counters of the PROCESS
                // library. They are left joined on session, measurement time and private_data, so
                // a sample with no numeric counters still appears with null values, which sum and
                // avg skip. The inner grouping turns each sample into one row. The cross join puts
                // the same time span on every row, so an empty analysis_interval view empties the
                // whole result. The outer grouping gives one row per session, program name and
                // version. For example, one process (one private_data value) sampled twice gives
                // num_runs = 1 and totals that add up both samples. start_time is a Unix time in
                // seconds, which 'unixepoch' turns into a date.
                string dbSQL = @"select 
                             strftime('%Y-%m-%d %H:%M:%S',interval_start_utc) as interval_start_utc,
                             strftime('%Y-%m-%d %H:%M:%S',interval_end_utc) as interval_end_utc,
                             strftime('%Y-%m-%d %H:%M:%S',interval_start_local) as interval_start_local,
                             strftime('%Y-%m-%d %H:%M:%S',interval_end_local) as interval_end_local,
                             proc_name, 
                        	 version, 
                             max(filename) as file_name, 
                             strftime('%Y-%m-%d %H:%M:%S', datetime(start_time, 'unixepoch')) as first_start_time,
                             count(distinct private_data) as num_runs,
                             sum(total_run) as total_run,sum(cpu_user_sec) as cpu_user_sec,
                             sum(cpu_kernel_sec) as cpu_kernel_sec,
                             sum(io_read) as io_read,
                             sum(io_write) as io_write,
                             sum(io_other) as io_other,
                             sum(page_fault) as page_fault,
                             sum(hard_page_fault) as hard_page_fault,
                             sum(disk_read_iobytes) as disk_read_iobytes,
                             sum(disk_write_iobytes) as disk_write_iobytes,
                             sum(tcpip_sendbytes) as tcpip_sendbytes,
                             sum(tcpip_receivebytes) as tcpip_receivebytes,
                             sum(udpip_sendbytes) as udpip_sendbytes,
                             sum(udpip_receivebytes) as udpip_receivebytes,
                             avg(avg_memory) as avg_memory,
                             max(peak_memory) as peak_memory 
                        from 
                        (
                             select 
                                  b.session_id,
                                  b.measurement_time as ts,
                                  b.private_data,
                        		  e.interval_start_utc, 
                        		  e.interval_end_utc,
                        		  e.interval_start_local,
                        		  e.interval_end_local,
                                  max( case when b.input_description = 'OS::PROCESS:FILENAME::' then b.value else null end ) as filename,
                                  max( case when b.input_description = 'OS::PROCESS:EXECNAME::' then b.value else null end ) as proc_name,
                                  max( case when b.input_description = 'OS::PROCESS:VERSION::' then b.value else null end ) as version,
                                  max( case when a.input_description = 'OS::PROCESS:START_TIME::' then a.value else null end ) as start_time,
                                  max( case when a.input_description = 'OS::PROCESS:RUNNING_TIME:MS:' then a.value else null end ) as total_run,
                                  max( case when d.input_description = 'OS::PROCESS:USER:SECS:' then d.value else null end ) as cpu_user_sec,
                                  max( case when d.input_description = 'OS::PROCESS:KERNEL:SECS:' then d.value else null end ) as cpu_kernel_sec,
                                  max( case when a.input_description = 'OS::PROCESS:IOREAD:BYTES:' then a.value else  null end ) as io_read,
                                  max( case when a.input_description = 'OS::PROCESS:IOWRITE:BYTES:' then a.value else null end ) as io_write,
                                  max( case when a.input_description = 'OS::PROCESS:IOOTHER:BYTES:' then a.value else null end ) as io_other,
                                  max( case when a.input_description = 'OS::PROCESS:PAGEFAULTS::' then a.value else null end ) as page_fault,
                                  max( case when a.input_description = 'OS:ETW:PROCESS:HARD_PAGEFAULTS::' then a.value else null end ) as hard_page_fault, 
                                  max( case when a.input_description = 'OS:ETW:PROCESS:DISKIO_READ:BYTES:' then a.value else null end ) as disk_read_iobytes,
                                  max( case when a.input_description = 'OS:ETW:PROCESS:DISKIO_WRITE:BYTES:' then a.value else null end ) as disk_write_iobytes,
                                  max( case when a.input_description = 'OS:ETW:PROCESS:TCPIP_SEND:BYTES:' then a.value else null end ) as tcpip_sendbytes,
                                  max( case when a.input_description = 'OS:ETW:PROCESS:TCPIP_RECEIVE:BYTES:' then a.value else null end ) as tcpip_receivebytes,
                                  max( case when a.input_description = 'OS:ETW:PROCESS:UDP_SEND:BYTES:' then a.value else null end ) as udpip_sendbytes,
                                  max( case when a.input_description = 'OS:ETW:PROCESS:UDP_RECEIVE:BYTES:' then a.value else null end ) as udpip_receivebytes,
                                  max( case when a.input_description = 'OS::PROCESS:WORKSET_SIZE:KBYTES:' then a.value else null end ) as avg_memory,
                                  max( case when a.input_description = 'OS::PROCESS:PEAK_WORKSET_SIZE:KBYTES:' then a.value else null end ) as peak_memory 
                             from
                             (
                                  select 
                                       a.SESSION_ID,
                                       datetime(c.measurement_time) as measurement_time,
                                       c.private_data as private_data,
                                       b.input_description,
                                       c.value 
                                  from 
                                       IDC_DATABASE.input_libraries a 
                                  inner join 
                                       IDC_DATABASE.inputs b 
                                  on 
                                       a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY 
                                  and            
                                       a.SESSION_ID = b.SESSION_ID 
                                  inner join 
                                       IDC_DATABASE.counters_STRING_TIME_DATA c 
                                  on 
                                       b.ID_INPUT = c.ID_INPUT 
                                  and            
                                       b.SESSION_ID = c.SESSION_ID 
                                  where 
                                       b.input_description in ('OS::PROCESS:FILENAME::','OS::PROCESS:EXECNAME::','OS::PROCESS:VERSION::') 
                             ) b 
                             left join 
                             (
                                  select 
                                       a.SESSION_ID,
                                       datetime(c.measurement_time) as measurement_time,
                                       c.private_data as private_data,
                                       b.input_description,
                                       c.value 
                                  from 
                                       IDC_DATABASE.input_libraries a 
                                  inner join 
                                       IDC_DATABASE.inputs b 
                                  on 
                                       a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY 
                                  and  
                                       a.SESSION_ID = b.SESSION_ID 
                                  inner join 
                                       IDC_DATABASE.counters_ULL_TIME_DATA c 
                                  on 
                                       b.ID_INPUT = c.ID_INPUT 
                                  and            
                                       b.SESSION_ID = c.SESSION_ID 
                                  where 
                                       a.name = 'PROCESS'
                             ) a 
                             on 
                                  a.measurement_time = b.measurement_time 
                             and 
                                  a.private_data = b.private_data 
                             and 
                                  a.session_id = b.session_id
                             left join 
                             (
                                  select 
                                       a.SESSION_ID,
                                       datetime(c.measurement_time) as measurement_time,
                                       c.private_data as private_data,
                                       b.input_description,
                                       c.value 
                                  from 
                                       IDC_DATABASE.input_libraries a 
                                  inner join 
                                       IDC_DATABASE.inputs b 
                                  on 
                                       a.ID_INPUT_LIBRARY = b.ID_INPUT_LIBRARY 
                                  and            
                                       a.SESSION_ID = b.SESSION_ID 
                                  inner join 
                                       IDC_DATABASE.counters_DOUBLE_TIME_DATA c 
                                  on 
                                       b.ID_INPUT = c.ID_INPUT 
                                  and           
                                       b.SESSION_ID = c.SESSION_ID 
                                  where 
                                       a.name = 'PROCESS'
                             ) d 
                             on 
                                  b.measurement_time = d.measurement_time 
                             and 
                                  b.private_data = d.private_data 
                             and 
                                  b.session_id = d.session_id
                        	 inner join
                        		valid_session_ids f
                        	 on
                        		b.session_id = f.session_id
                             cross join
                                analysis_interval e
                             group by  
                                  b.measurement_time,
                                  b.private_data,
                                  b.session_id,
                                  e.interval_start_utc,
                                  e.interval_end_utc,
                                  e.interval_start_local,
                                  e.interval_end_local
                        ) 
                        group by 
                             session_id,
                             proc_name,
                             version";
                // This prefix is four characters long, which is why the Substring(4) call below
                // cuts exactly this prefix.
                const string legacyPrefix = @"\??\";
                String sessionStartTime = null;
                dbConnection.GetV8RowHeader(options.SystemGuid, ref sessionStartTime);
                // Each row holds one program version within one valid session. file_name is the
                // greatest file path seen for that group, or null when none was recorded.
                resultsTable = dbConnection.RetrieveTableData(dbSQL);
                // The two new columns start empty for every row. The loop below fills them, or
                // sets them to "NA" when there is no path.
                resultsTable.Columns.Add("FileDescription");
                resultsTable.Columns.Add("CompanyName");
                foreach (DataRow row in resultsTable.Rows)
                {
                    // A null database value becomes an empty string here, so a group with no
                    // recorded path falls into the "NA" branch.
                    string fileName = row["file_name"].ToString();
                    if (fileName.StartsWith(legacyPrefix))
                    {
                        // For example, \??\C:\Windows\notepad.exe becomes C:\Windows\notepad.exe,
                        // a path that GetVersionInfo can open.
                        fileName = fileName.Substring(4);
                    }
                    // Trimming happens after the prefix check, so a path made only of spaces ends
                    // up empty and gets "NA".
                    fileName = fileName.Trim();
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        // GetVersionInfo reads the file on this machine, so it throws when the
                        // file is missing or cannot be read. The empty catch keeps one bad path
                        // from stopping the report, and that row's two columns keep no value.
                        try
                        {
                            // Description and publisher come from the file's version resource. A
                            // file without one gives no text for them.
                            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(fileName);
                            row["FileDescription"] = versionInfo.FileDescription;
                            row["CompanyName"] = versionInfo.CompanyName;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        // "NA" marks rows with no file path at all. Rows whose lookup failed keep
                        // empty columns instead, so the two cases stay apart in the report.
                        row["FileDescription"] = "NA";
                        row["CompanyName"] = "NA";
                    }
                }

                // The path is needed only for the lookup above, so it is dropped before writing.
                // The report carries the description and publisher instead.
                resultsTable.Columns.Remove("file_name");
                // The system GUID is passed as the prefix, and the report goes to the collector
                // data folder that also holds Process.atldb.
                LogQueryResultsConfig logResultConfig = new LogQueryResultsConfig();
                logResultConfig.Prefix = options.SystemGuid;
                logResultConfig.DirectoryPath = options.CollectorDataLocation;
                // The same name tags the error message in the catch below, so a failed run can be
                // matched to the report it should have written.
                logResultConfig.FilenamePrefix = "V8_1_PLIST";
                dbConnection.logDataTableResults(logResultConfig, resultsTable);
            }
            catch (Exception e)
            {
                // A failure at any earlier step, such as the attach, a create statement or the
                // main query, skips every later step, so no report is written for that run. The
                // message includes the full exception text, stack trace included.
                LogAtlMessage(SvcLogger.LogLevel.ERROR, SvcLogger.AtlErrorCodes.PROCESS_ANALYZER, "Exception while running Process analyzer task: " + e.ToString(), "V8_1_PLIST");
            }
            finally
            {
                // The connection is disposed on success and on failure alike. The null check
                // covers the case where the constructor threw before the connection was assigned.
                if (dbConnection != null)
                {
                    dbConnection.Dispose();
                }
            }
        }
    }
}
