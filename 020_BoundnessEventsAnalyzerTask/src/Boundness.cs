/*
 * Turns mouse icon-state rows into boundness events, which are Busy or Loading spells that last
 * until the next foreground app change for at least a threshold, and stores them in a local
 * database file. Execute builds the event table with GenerateBoundnessData, checks it with
 * DataTableIsValid and only then writes it through GenerateBoundnessDB. Any exception from these
 * steps, including ones rethrown by the database step, is logged at Error level in Execute and not
 * passed on. The column names in BoundnessEventCols name both the in-memory DataTable columns and
 * the SQL table columns, so the two schemas match.
 */
using Intel.SUR.Common;
using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using AnalyzerTask;

namespace BoundnessEventsAnalyzerTask
{
    public class BoundnessEventCols
    {
        /// <summary>
        /// Renaming any of these changes the stored schema too, and because the table is created
        /// with IF NOT EXISTS, an existing database file keeps its old columns.
        /// </summary>
        public static string MeasurementTime = "ts";
        public static string EventName = "event_name";
        public static string Value1 = "value_level1";
        public static string Value2 = "value_level2";
        public static string Value3 = "value_level3";
        public static string Duration = "duration_ms";
    }
    public class BoundnessEventsAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "BoundnessEventsAnalyzerTask";
        public const string BoundnessDbName = "boundnessEvents.atldb";

        /// <summary>
        /// Holds the enum names of Busy and Loading, and List.Contains matches row text against
        /// them with ordinal, case-sensitive string equality.
        /// </summary>
        public static List<string> boundnessEventStates = new List<string> { Enum.GetName(typeof(IconStates), IconStates.Busy), Enum.GetName(typeof(IconStates), IconStates.Loading) };
        /// <summary>
        /// Events whose Busy/Loading spell is shorter than this many milliseconds are dropped by
        /// GenerateBoundnessData.
        /// </summary>
        public int BoundnessDurEventsThreshold = 5000; //ms

        public BoundnessEventsAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            try
            {
                DataTable boundnessDataTable;
                boundnessDataTable = GenerateBoundnessData(options, BoundnessDurEventsThreshold);

                // If the table fails the check, the task returns before GenerateBoundnessDB runs,
                // so nothing is written for this run.
                if (!AnalyzerTaskBase.DataTableIsValid(boundnessDataTable, AssemblyVersion.ToString(), ID, options.SystemGuid, options.Logger, false))
                {
                    return;
                }
                GenerateBoundnessDB(boundnessDataTable, options.Logger, options);

            }
            catch (Exception ex)
            {
                // The short message goes to the ATL log with an error code, while the full
                // exception text, stack included, goes to the service logger on the next line.
                LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ExceptionRelatedToAn_aTask, "Exception while running Boundness Alyzer Task: " + ex.Message, BoundnessEventsAnalyzerTask.ID);
                options.Logger.Log(SvcLogger.LogLevel.Error, "Exception while running Boundness Alyzer Task" + ex.ToString());
            }

        }

        public static DataTable CreateBoundnessDataTable()
        {
            DataTable boundnessDataTable = new DataTable();
            boundnessDataTable.Columns.Add(BoundnessEventCols.MeasurementTime, typeof(string));
            boundnessDataTable.Columns.Add(BoundnessEventCols.EventName, typeof(string));
            boundnessDataTable.Columns.Add(BoundnessEventCols.Value1, typeof(string));
            boundnessDataTable.Columns.Add(BoundnessEventCols.Value2, typeof(string));
            boundnessDataTable.Columns.Add(BoundnessEventCols.Value3, typeof(string));
            boundnessDataTable.Columns.Add(BoundnessEventCols.Duration, typeof(string));
            return boundnessDataTable;
        }
        //Generate boundness data from Icon State calculations
        // Boundness Events only include IconState=Busy and Loading and with duration > threshold
        public static DataTable GenerateBoundnessData(AnalyzerTaskExecutionOptions options, int boundnessThreshold)
        {
            DataTable boundnessEventsDataTable = CreateBoundnessDataTable();
            // When this returns null, the null is handed straight back to Execute, where it goes
            // through the validity check.
            DataTable iconStateDataTable = IconState.GetMouseIconStates(options.IdcDatabaseFilename, options.Logger, options.CollectorIdleAwarenessSetting);
            //No data is available from iconState to calculate boundness events. return.
            if (iconStateDataTable == null) return iconStateDataTable;
            foreach (DataRow row in iconStateDataTable.Rows)
            {
                //Only include IconState=Busy and Loading for boundness events
                if (!boundnessEventStates.Contains(row[IconStateCols.IconState.Key].ToString()))
                {
                    continue;
                }
                //Duration exists if there is a subsequent window event after the Busy/Loading iconState
                if (string.IsNullOrEmpty(row[IconStateCols.NextForegroundAppTs.Key].ToString()))
                {
                    continue;
                }
                // DateTime.Parse uses the current culture and throws on text it can't read, and
                // that exception ends the loop and is logged by Execute.
                var time1 = DateTime.Parse(row[IconStateCols.MeasurementTime.Key].ToString());
                var time2 = DateTime.Parse(row[IconStateCols.NextForegroundAppTs.Key].ToString());
                // For example, 10:00:00 to 10:00:07 gives 7000 ms, which is kept at the default
                // 5000 threshold. A next timestamp earlier than ts gives a negative value, which
                // is always skipped.
                double duration = (time2 - time1).TotalMilliseconds;
                //Only include boundness events with busy icon state for over boundness duration threshold
                if (duration < boundnessThreshold)
                {
                    continue;
                }
                DataRow boundnessEvent = boundnessEventsDataTable.NewRow();
                // The start time is re-formatted here with the current culture, so its text may
                // differ from the source ts text.
                boundnessEvent[BoundnessEventCols.MeasurementTime] = time1.ToString();
                boundnessEvent[BoundnessEventCols.EventName] = row[IconStateCols.IconState.Key].ToString();
                boundnessEvent[BoundnessEventCols.Value1] = row[IconStateCols.NextForegroundAppName.Key];
                boundnessEvent[BoundnessEventCols.Value2] = row[IconStateCols.NextForegroundPid.Key].ToString();
                // No third value exists for these events, so it is stored as an empty string.
                boundnessEvent[BoundnessEventCols.Value3] = string.Empty;
                // The double is stored as text and can carry a fractional part of a millisecond.
                boundnessEvent[BoundnessEventCols.Duration] = duration.ToString();

                boundnessEventsDataTable.Rows.Add(boundnessEvent);
            }
            return boundnessEventsDataTable;

        }

        void GenerateBoundnessDB(DataTable data, Intel.SUR.Common.SvcLogger logger, AnalyzerTaskExecutionOptions options)
        {
            DBQueryEngine dbQueryEngine = new DBQueryEngine();
            // The database file sits in the collector's data folder, and repeated runs add rows to
            // the same BOUNDNESSEVENTS table.
            string dbFilePath = Path.Combine(options.CollectorDataLocation, BoundnessDbName);
            try
            {
                dbQueryEngine.InitDBConnection(dbFilePath, logger);
                string tableCreateQuery = @"create table IF NOT EXISTS BOUNDNESSEVENTS(
                                                             " + BoundnessEventCols.MeasurementTime + @" string,
                                                             " + BoundnessEventCols.EventName + @" string,
                                                             " + BoundnessEventCols.Value1 + @" string,
                                                             " + BoundnessEventCols.Value2 + @" string,
                                                             " + BoundnessEventCols.Value3 + @" string,
                                                             " + BoundnessEventCols.Duration + @" string
                                                             )";
                dbQueryEngine.RunQuery(tableCreateQuery);

                // The six positional placeholders follow the same column order in which
                // CreateBoundnessDataTable adds its columns.
                string insertQuery = @"INSERT INTO BOUNDNESSEVENTS ( 
                                            " + BoundnessEventCols.MeasurementTime + @", 
                                            " + BoundnessEventCols.EventName + @", 
                                            " + BoundnessEventCols.Value1 + @", 
                                            " + BoundnessEventCols.Value2 + @", 
                                            " + BoundnessEventCols.Value3 + @", 
                                            " + BoundnessEventCols.Duration + @") VALUES (?,?,?,?,?,?)";

                dbQueryEngine.InsertDataTableInto(dbFilePath, data, insertQuery);
            }
            catch (Exception ex)
            {
                // The wrapped message keeps the inner exception's full text. Execute catches it
                // and logs it.
                throw new Exception("Error Generating Boundness DB:" + ex.ToString());
            }
            finally
            {
                // The finally block disposes the engine whether the create or insert succeeded or
                // threw.
                if (dbQueryEngine != null) dbQueryEngine.Dispose();
            }
        }
    }
}
