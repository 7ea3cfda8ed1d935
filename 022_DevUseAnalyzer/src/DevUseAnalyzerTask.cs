/*
 * Turns device-interface trace data from the collector database into two outputs: usage time per
 * known device, and a time series of 2-in-1 mode state. Execute runs the known-devices analysis
 * first and the 2-in-1 analysis second. Each analysis opens its own DBQueryEngine on
 * options.IdcDatabaseFilename, gets a row header from the system GUID, and writes under
 * options.CollectorDataLocation with a fixed filename prefix. The 2-in-1 path hands a SQL query
 * straight to the engine, which writes its results. The known-devices path loads rows into memory,
 * replays device status changes and power-off events in time order, and writes one summary row per
 * device. Both analyses log failures and do not rethrow them.
 */
using AnalyzerTask;
using Intel.SUR.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DevUseAnalyzer
{
    /// <summary>
    /// The DevUse analyzer task processes the V8 device interface traces and reports
    /// the usage of known devices and the 2-in-1 mode state.
    /// </summary>
    public class DevUseAnalyzerTask : AnalyzerTaskBase
    {

        
        #region Public Constants

        /// <summary>
        /// Serves as the filename prefix for the known-devices output and as the starting value
        /// that GetV8RowHeader receives by reference; V8DEVUSE2IN1 plays the same part for the
        /// 2-in-1 output.
        /// </summary>
        public const string V8DEVUSE4KNOWN = "V8DEVUSE4KNOWN";
        public const string   V8DEVUSE2IN1 = "V8DEVUSE2IN1";
        public const string   ID = "V8DEVUSE";

        #endregion


        #region Constructor

        /// <summary>
        /// The DevUse analyzer task constructor
        /// </summary>
        /// <param name="dependencies"></param>
        /// <param name="paramString"></param>
        public DevUseAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
		{
		}

        #endregion


        #region Public Functions

        /// <summary>
        /// This function executes the task
        /// </summary>
        /// <param name="options"></param>
        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            // Each Analyze catches and logs its own exceptions, so a failure in the known-devices
            // step does not stop the 2-in-1 step; this handler only sees what escapes them.
            try
            {
                DevUse_KnownDevices dev_use = new DevUse_KnownDevices();
                dev_use.Analyze(options, this);

                DevUse_2In1 device_in_2in1_mode = new DevUse_2In1();
                device_in_2in1_mode.Analyze(options, this);
            }
            catch (Exception ex)
            {
                LogAtlMessage(SvcLogger.LogLevel.ERR, SvcLogger.AtlErrorCodes.AtlDevInFail, "Exception while running Dev Use analyzer task: " + ex.Message, ID);
                options.Logger.Log(SvcLogger.LogLevel.ERR, "Exception while running Dev Use: " + ex.ToString());
            }
        }

        #endregion
    }


    /// <summary>
    /// This class handles the device use from performance and analytical view point
    /// This will avoid the complex computation of the DB e.g., join among multiple tables, while getting the data
    /// </summary>
    class DevUse_2In1
    {
        #region Public Functions

        /// <summary>
        /// Function Analyzes the V8 Device Use Traces and generates CSV file.
        /// </summary>
        /// <param name="options"></param>
        /// <param name="task"></param>
        public void Analyze(AnalyzerTaskExecutionOptions options, DevUseAnalyzerTask task)
        {
            // Each 2-in-1 sample becomes one row with its timestamp and a code: raw value 2 maps
            // to 'T', 3 to 'NT' and 1 to 'U', and any other value leaves the status column NULL.
            // Inputs and counters are matched on both id_input and session_id, so samples from
            // different sessions that share an input id stay apart.
            string sql_extract_query = @"
                         SELECT datetime(b.measurement_time) as measurement_time, 
                         case when b.value=2 then 'T' when b.value=3 then 'NT' when b.value=1 then 'U' end as twoin1status  
                         from inputs a inner join counters_ull_time_data b  on a.id_input=b.id_input and a.session_id=b.session_id
                         where ( a.input_description='DEVINTERFACE:::2_IN_1_STATE::' ) order by measurement_time asc ";

            try
            {
                using (DBQueryEngine engine = new DBQueryEngine())
                {
                    engine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                    string scv_name = DevUseAnalyzerTask.V8DEVUSE2IN1;
                    // scv_name is passed by reference, so the prefix set on the config below is
                    // whatever GetV8RowHeader leaves in it, not necessarily the constant.
                    engine.GetV8RowHeader(options.SystemGuid, ref scv_name);

                    LogQueryResultsConfig config = new LogQueryResultsConfig();
                    config.Prefix = scv_name;
                    config.DirectoryPath = options.CollectorDataLocation;
                    config.FilenamePrefix = DevUseAnalyzerTask.V8DEVUSE2IN1;
                    config.Query = sql_extract_query;
                    // The engine runs config.Query itself and writes the results; no rows pass
                    // through this method.
                    engine.LogQueryResults(config);

                }
            }
            catch (Exception ex)
            {
                task.LogAtlMessage(SvcLogger.LogLevel.ERR, SvcLogger.AtlErrorCodes.AtlDevInFail,
                    "Exception while running DevUse2in1 analyzer task: " + ex.Message, "DevUseAnalyzerTask");
                options.Logger.Log(SvcLogger.LogLevel.ERR, "Exception while running DevUse2in1 " + ex.ToString());
            }
        }

        #endregion
    }


    /// <summary>
    /// This class handles the device use from performance and analytical view point
    /// This will avoid the complex computation of the DB e.g., join among multiple tables, while getting the data
    /// </summary>
    class DevUse_KnownDevices
    {
        #region Constants

        /// <summary>
        /// Source tag for this class's log messages; it is not the same string as
        /// DevUseAnalyzerTask.ID.
        /// </summary>
        public const string ID = "DevUseAnalyzerTask";
        /// <summary>
        /// The KEY_ names must match the column aliases in the query in Analyze, because rows are
        /// read by these names.
        /// </summary>
        public const string KEY_MEASUREMENT_TIME = "MEASUREMENT_TIME";
        public const string KEY_PRIVATE_DATA = "PRIVATE_DATA";
        public const string KEY_DEV_GUID = "Dev_GUID";
        public const string KEY_DEV_HW_NAME = "Dev_HW_Name";
        public const string KEY_DEV_NAME = "Device_Friendly_Name";
        public const string KEY_STATUS = "Status";
        /// <summary>
        /// A row whose Dev_GUID column equals one of these strings is handled as a power event, not
        /// as a device. The query's last UNION branch emits SYSTEMPOWERSTAT(0) at the session close
        /// time.
        /// </summary>
        public const string KEY_STATE_UP = "SYSTEMPOWERSTAT(1)";
        public const string KEY_STATE_DOWN = "SYSTEMPOWERSTAT(0)";

        /// <summary>
        /// INSERTED and PRESENT count as active and accrue usage time. REMOVED stops accrual, and
        /// any other code is ignored by the state switch in Analyze.
        /// </summary>
        public const int DEV_STATUS_UNKNOWN = 0;
        public const int DEV_STATUS_INSERTED = 1;
        public const int DEV_STATUS_REMOVED = 2;
        public const int DEV_STATUS_PRESENT = 4;

        #endregion


        #region Structures

        /// <summary>
        /// Contains the row data from the query and also DevUse Calculated values.
        /// </summary>
        public class DevUseKnownDevicesRow
        {
            #region internal
            /// <summary>
            /// The Device Status
            /// </summary>
            public int dev_status = DevUse_KnownDevices.DEV_STATUS_REMOVED;

            /// <summary>
            /// The Device Use Duration in Seconds
            /// </summary>
            public double dev_usage_seconds = 0.0d;

            /// <summary>
            /// The Previous known Device Status
            /// </summary>
            public int dev_status_cache = DevUse_KnownDevices.DEV_STATUS_UNKNOWN;

            /// <summary>
            /// The first Device Status of the row
            /// </summary>
            public int dev_status_first = DevUse_KnownDevices.DEV_STATUS_UNKNOWN;
           
            /// <summary>
            /// Helper function which ends a device state change
            /// </summary>
            /// <param name="poweroff"></param>
            /// <param name="ts"></param>
            /// <returns></returns>
            public double powerstat(bool poweroff, DateTime ts)
            {
                // Only a power-off can close an interval; with poweroff false nothing changes and
                // the current total is returned. On power-off, an INSERTED or PRESENT device gets
                // the seconds since measurement_time added and its timer moved to ts. Its old
                // status goes to dev_status_cache and its status becomes REMOVED, so a second call
                // adds nothing. Example: present since 10:00:00 and powered off at 10:30:00 adds
                // 1800 seconds.
                if (poweroff)
                {
                    if (this.dev_status == DevUse_KnownDevices.DEV_STATUS_INSERTED ||
                        this.dev_status == DevUse_KnownDevices.DEV_STATUS_PRESENT)
                    {
                        this.dev_usage_seconds += (ts - this.measurement_time).TotalSeconds;
                        this.measurement_time = ts;
                        this.dev_status_cache = this.dev_status;
                        this.dev_status = DevUse_KnownDevices.DEV_STATUS_REMOVED;
                    }
                }
                return dev_usage_seconds;
            }

            #endregion
            /// <summary>
            /// Hash of the (dev_guid, dev_hw_name) pair; Analyze finds a device's entry by it, so
            /// rows with the same GUID and hardware name update one entry.
            /// </summary>
            public int dev_uqid;
            /// <summary>
            /// Start of the open interval while the device is active, otherwise the time of its
            /// last change; this is the timestamp written to the output.
            /// </summary>
            public DateTime measurement_time;
            public int private_data;
            public string dev_guid;
            public string dev_hw_name;
            public string dev_friendly_name;
        }
        #endregion


        #region Public Functions

        /// <summary>
        /// Retrieve the input and counter metric data for Device Interface Instrumentation
        /// </summary>
        /// <param name="options"></param>
        /// <param name="task"></param>
        public void Analyze(AnalyzerTaskExecutionOptions options, DevUseAnalyzerTask task)
        {
            // Returns one time-ordered stream of three kinds of rows. Device rows pivot the GUID,
            // hardware name and friendly name strings into one row per (MEASUREMENT_TIME,
            // PRIVATE_DATA) and join the status counter with the same time and PRIVATE_DATA. OS
            // sleep-state rows reuse those column names for the input's name, description, GUID
            // and id. A single row holds the largest CLOSE_TIME_LOCAL metadata value, tagged
            // SYSTEMPOWERSTAT(0) with status 0. UNION also drops duplicate rows.
            string sql_extract_query = @"

                SELECT

                    A.MEASUREMENT_TIME as MEASUREMENT_TIME,
	                A.PRIVATE_DATA as PRIVATE_DATA,
	                MAX(CASE WHEN A.INPUT_DESCRIPTION='DEVINTERFACE:::DEV_GUID::' THEN A.VALUE END) AS Dev_GUID,
	                MAX(CASE WHEN A.INPUT_DESCRIPTION='DEVINTERFACE:::DEVICE_HW_NAME::' THEN A.VALUE END) AS Dev_HW_Name,
                    MAX(CASE WHEN A.INPUT_DESCRIPTION='DEVINTERFACE:::DEVICE_FRIENDLY_NAME::' THEN A.VALUE END) AS Device_Friendly_Name,
                    MAX(CASE WHEN B.INPUT_DESCRIPTION='DEVINTERFACE:::STATUS::' THEN B.VALUE END) AS Status

                FROM

                    (
                        SELECT
                            I.INPUT_DESCRIPTION,
                            S.MEASUREMENT_TIME,
                            S.PRIVATE_DATA,
                            S.VALUE
                        FROM INPUTS I
                        INNER JOIN COUNTERS_STRING_TIME_DATA  S
                        ON I.ID_INPUT = S.ID_INPUT AND I.SESSION_ID=S.SESSION_ID
                        WHERE (
                            I.INPUT_DESCRIPTION='DEVINTERFACE:::DEV_GUID::'
                            OR I.INPUT_DESCRIPTION='DEVINTERFACE:::DEVICE_HW_NAME::'
                            OR I.INPUT_DESCRIPTION='DEVINTERFACE:::DEVICE_FRIENDLY_NAME::'
                            )
                    )
                A INNER JOIN
                    (
                        SELECT
                            D.INPUT_DESCRIPTION,
                            U.MEASUREMENT_TIME,
                            U.PRIVATE_DATA,
                            U.VALUE
                        FROM INPUTS D
                        INNER JOIN COUNTERS_ULL_TIME_DATA U
                        ON D.ID_INPUT = U.ID_INPUT AND D.SESSION_ID=U.SESSION_ID
                        WHERE D.INPUT_DESCRIPTION='DEVINTERFACE:::STATUS::'
                    ) B
                ON A.MEASUREMENT_TIME=B.MEASUREMENT_TIME AND A.PRIVATE_DATA=B.PRIVATE_DATA
                GROUP BY
                A.MEASUREMENT_TIME, A.PRIVATE_DATA

                UNION 

                SELECT
		
			        UU.MEASUREMENT_TIME,
			        UU.PRIVATE_DATA,
			        II.INPUT_NAME AS Dev_GUID,
			        II.INPUT_DESCRIPTION AS Dev_HW_Name,
			        II.GUID AS Device_Friendly_Name,
			        II.ID_INPUT AS Status
			
		        FROM

                INPUTS II INNER JOIN COUNTERS_ULL_TIME_DATA UU
		        ON II.ID_INPUT = UU.ID_INPUT 
				and II.session_id = UU.session_id
		        WHERE INPUT_DESCRIPTION IN ('OS:::SSTATE_DOWN::','OS:::SSTATE_UP::')
				GROUP BY UU.MEASUREMENT_TIME, UU.PRIVATE_DATA
				
				UNION 
				select 
				    MAX(VALUE) as MEASUREMENT_TIME,
				    0 as PRIVATE_DATA,
				    'SYSTEMPOWERSTAT(0)' AS Dev_GUID,
				    KEY AS Dev_HW_Name,
				    SESSION_ID AS GUID,
				    0 AS Status
				    from DB_META_DATA
				WHERE KEY = 'CLOSE_TIME_LOCAL'

				ORDER BY MEASUREMENT_TIME ASC	

                ";

            // The engine is created outside the try, so an exception from its constructor reaches
            // Execute's handler instead of the one here.
            using (DBQueryEngine engine = new DBQueryEngine())
            {
                try
                {
                    engine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                    // The whole result set is loaded into memory because the replay below reads
                    // rows in order and keeps per-device state across them.
                    DataTable dt = engine.RetrieveTableData(sql_extract_query);
                    string scv_name = DevUseAnalyzerTask.V8DEVUSE4KNOWN;
                    engine.GetV8RowHeader(options.SystemGuid, ref scv_name);

                    // The six columns line up, in order, with the vals array filled for each
                    // device at the end.
                    DataTable dt_devices = new DataTable();
                    dt_devices.Columns.Add("ts", typeof(string));
                    dt_devices.Columns.Add("device", typeof(string));
                    dt_devices.Columns.Add("hw_name", typeof(string));
                    dt_devices.Columns.Add("name", typeof(string));
                    dt_devices.Columns.Add("duration", typeof(double));
                    dt_devices.Columns.Add("status", typeof(int));

                    // With no rows, nothing is written and only a debug message is logged.
                    if (dt.IsInitialized && dt.Rows.Count > 0)
                    {
                        // Holds the time of the last row read once the loop ends; since rows are
                        // time-ordered, it closes any device still active.
                        DateTime lastrecord = new DateTime();
                        
                        List<DevUseKnownDevicesRow> list = new List<DevUseKnownDevicesRow>();

                        // Analyze the table
                        foreach (DataRow row in dt.Rows)
                        {
                            string dev_guid = row[KEY_DEV_GUID].ToString();
                            string dev_hw_name = row[KEY_DEV_HW_NAME].ToString();
                            DateTime measurement_time = System.Convert.ToDateTime(row[KEY_MEASUREMENT_TIME]);

                            // The status is converted before the branch below, so power-event rows
                            // also need a Status value that converts to int.
                            int status = System.Convert.ToInt32(row[KEY_STATUS]);
                            // previousstatus and firststatus keep this row's status unless a
                            // switch case below overwrites them.
                            int previousstatus = status;
                            int firststatus = status;

                            // An anonymous type's hash is built from its property values, so an
                            // equal GUID and hardware name give an equal id within one run.
                            int this_device_unique_id = new { key = dev_guid, name = dev_hw_name }.GetHashCode();

                            lastrecord = measurement_time;
                            int indx = -1;
                            // Power rows are told apart from device rows only by the Dev_GUID
                            // text.
                            if (row[KEY_DEV_GUID].ToString().Equals(KEY_STATE_DOWN.ToString()))
                            {
                                // The system went down: close all device usage still open
                                foreach (var item in list)
                                    item.powerstat(true, measurement_time);
                            }
                            else if (row[KEY_DEV_GUID].ToString().Equals(KEY_STATE_UP.ToString()))
                            {
                                // The system came up: nothing to close
                                foreach (var item in list)
                                    item.powerstat(false, measurement_time);
                            }
                            else
                            { 
                                // first find the item
                                if (list.Exists(o => o.dev_uqid== this_device_unique_id))
                                {
                                    // indx stays -1 when no entry has this id, which sends the row
                                    // to the branch that creates a new entry.
                                    indx = list.FindIndex(o => o.dev_uqid== this_device_unique_id);
                                }
                                else
                                {
                                    indx = -1;
                                }
                                // if found
                                if (indx > -1)
                                {
                                    // apply the rules to the item
                                    // read the item
                                    previousstatus = list[indx].dev_status;

                                    switch (status)
                                    {
                                        // A removal adds the elapsed seconds only if the device
                                        // was active, and the timer moves to the removal time
                                        // either way. firststatus takes the stored pre-removal
                                        // status, so a device removed after being present keeps
                                        // dev_status_first PRESENT and is reported. Example:
                                        // inserted 09:00:00 and removed 09:45:00 adds 2700
                                        // seconds.
                                        case DEV_STATUS_REMOVED:
                                            {
                                                if (previousstatus == DEV_STATUS_INSERTED || previousstatus == DEV_STATUS_PRESENT)
                                                {
                                                    list[indx].dev_usage_seconds += (measurement_time - list[indx].measurement_time).TotalSeconds;
                                                }
                                                list[indx].measurement_time = measurement_time;
                                                previousstatus = status;
                                                firststatus = list[indx].dev_status;
                                                break;
                                            }
                                        case DEV_STATUS_INSERTED:
                                        case DEV_STATUS_PRESENT:
                                            {
                                                // Only a change from inactive to active restarts the
                                                // timer. INSERTED followed by PRESENT, or a repeated
                                                // PRESENT, keeps the earlier start, so the interval
                                                // is not cut short, and previousstatus keeps the
                                                // stored status.
                                                if (!(previousstatus == DEV_STATUS_INSERTED || previousstatus == DEV_STATUS_PRESENT))
                                                {
                                                    list[indx].measurement_time = measurement_time;
                                                    previousstatus = status;
                                                    firststatus = status;
                                                }
                                                break;
                                            }
                                        // An unknown code leaves time and usage alone. It is still
                                        // stored below as dev_status and as dev_status_first, so
                                        // the device then counts as inactive.
                                        default:
                                            { break; }
                                    }

                                    // All three status fields are overwritten on every device row,
                                    // so dev_status_first reflects the rule applied to the latest
                                    // row, not the device's very first status.
                                    list[indx].dev_status = status;
                                    list[indx].dev_status_cache = previousstatus;
                                    list[indx].dev_status_first = firststatus;

                                    // write the new item
                                    // or insert the new item
                                }
                                else
                                {
                                    // item not found add new
                                    int private_data = System.Convert.ToInt32(row[KEY_PRIVATE_DATA]);

                                    string dev_friendly_name = row[KEY_DEV_NAME].ToString();
                                    DevUseKnownDevicesRow knownrow = new DevUseKnownDevicesRow();

                                    knownrow.dev_uqid = this_device_unique_id;
                                    // A new entry starts its timer at this row's time whatever its
                                    // status. If it starts as REMOVED, a later INSERTED or PRESENT
                                    // resets the timer before any time counts.
                                    knownrow.measurement_time = measurement_time;
                                    knownrow.private_data = private_data;
                                    knownrow.dev_guid = dev_guid;
                                    knownrow.dev_hw_name = dev_hw_name;
                                    knownrow.dev_friendly_name = dev_friendly_name;
                                    knownrow.dev_status = status;
                                    knownrow.dev_status_cache = status;
                                    knownrow.dev_status_first = status;

                                    list.Add(knownrow);


                                }
                            }

                        }

                        // Every device is closed at the last row's time before output, so a device
                        // still active at the end accrues up to that time.
                        foreach (var k in list)
                        {
                            k.powerstat(true, lastrecord);

                            object[] vals = new object[6];
                            vals[0] = k.measurement_time.ToString("yyyy-MM-dd HH:mm:ss");
                            vals[1] = k.dev_guid;
                            vals[2] = k.dev_hw_name;
                            vals[3] = k.dev_friendly_name;
                            // Math.Round with default rounding sends halves to the nearest even
                            // value: 1799.5 becomes 1800 and 2.5 becomes 2. The result stays a
                            // double to match the duration column.
                            vals[4] = Math.Round(k.dev_usage_seconds);
                            vals[5] = k.dev_status_first;


                            // Devices whose dev_status_first is REMOVED are left out, even with
                            // nonzero usage. Example: active, then closed by a power-off, then
                            // reported removed; the stored status is already REMOVED, so
                            // firststatus becomes REMOVED.
                            if ((int)vals[5] != DEV_STATUS_REMOVED)
                                dt_devices.Rows.Add(vals);
                        }
                        LogQueryResultsConfig config = new LogQueryResultsConfig();
                        config.Prefix = scv_name;
                        config.DirectoryPath = options.CollectorDataLocation;
                        config.FilenamePrefix = DevUseAnalyzerTask.V8DEVUSE4KNOWN;
                        // Writes the table built in memory, where the 2-in-1 path instead hands
                        // the engine a query.
                        engine.logDataTableResults(config, dt_devices);
                    }
                    else
                    {
                        task.LogAtlMessage(SvcLogger.LogLevel.DEBUG, SvcLogger.AtlErrorCodes.AtlAssistantNoData,
                            "No metrics found to associal with Known Devices", ID);
                    }
                }
                catch (Exception ex)
                {
                    // The full exception text goes only to the task log here; options.Logger is
                    // not called.
                    task.LogAtlMessage(SvcLogger.LogLevel.ERR, SvcLogger.AtlErrorCodes.AtlDevInFail,
                        "Exception while running DevUseForKnown analyzer task: " + ex.ToString(), ID);
                }
            }
        }
        #endregion


    }
}
