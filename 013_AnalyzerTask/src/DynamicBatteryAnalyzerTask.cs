/*
 * Turns battery and power samples from the collector database into a timeline of power events and
 * writes that timeline as a delimited text file. Execute reads the samples through
 * DIRECT_DB_ACCESS and walks them in order. Along the way it carries the latest battery readings,
 * the power state and the power-source label, and appends an Event for each wake, sleep or AC/DC
 * sample. SESSION_START and SESSION_END events bracket the list at the first and last sample
 * times. The list then passes through three steps in a fixed order: Consolidate thins out events
 * lying within ten seconds of each other, AddDurations fills each kept event's duration from the
 * next event's time, and LogEvents writes one row per event under the session row header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Intel.SUR.Common;
using Intel.SUR.Common.MetricsMap;
using static Intel.SUR.Common.SvcLogger;

namespace AnalyzerTask
{
    public class DynamicBatteryAnalyzerTask : AnalyzerTaskBase
    {
        /// <summary>
        /// This is the same string the constructor passes to the base class as the task name.
        /// </summary>
        public const string ID = "BatteryAnalyserTask";
        /// <summary>
        /// Serves both as the prefix of the output file name and as the tag on every log message
        /// this task emits.
        /// </summary>
        public const string FILE_PREFIX = "V8BATTEVENTS";

        public DynamicBatteryAnalyzerTask(List<string> dependencies, string paramString = null) 
            : base("BatteryAnalyserTask", dependencies, paramString)
        {
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            DIRECT_DB_ACCESS db = new DIRECT_DB_ACCESS();

            MetricsList metricsList = new MetricsList();

            // Add battery related metrics.
            metricsList.Add_DynamicBattery();

            List<SampleData> allsamples = db.GetSampleData(options.IdcDatabaseFilename,
                                                options.Logger,
                                                metricsList);

            // A null result and an empty list are handled apart: null is logged as a query error
            // and empty as a warning that nothing was extracted. Both end the task before any
            // event list or file is built.
            if ( allsamples == null )
            {
                this.LogAtlMessage(LogLevel.Error,
                                      AtlErrorCodes.EXECUTEQUERY_FAILED, 
                                      "Error while running query to generate data.",
                                      FILE_PREFIX);

                return;
            }
            else if (allsamples.Count <= 0)
            {
                this.LogAtlMessage(LogLevel.Warning,
                                   AtlErrorCodes.NO_EVENTS_FOUND, 
                                   "No battery events were extracted from raw data",
                                   FILE_PREFIX);
                return;
            }

            List<MetricData> list;

            // Every event built in the loop carries this value, 0; only SESSION_START is given -1.
            int order = 0;
            List<Event> events = new List<Event>();
            //Start with the first timestamp
            string strPowerState = "POWERON";
            // Power-source label copied into each event. It is UN until a POWER_SOURCE sample sets
            // DC or AC, and it goes back to UN after each sleep.
            string strEventType = "UN";
            // Both readings start at -1 and afterwards keep the last value seen. An event
            // therefore reports the most recent readings from its own sample or any earlier one.
            float minRemain = -1.0f;
            double percentRemain = -1.0;

            // Added before any sample is read, so it always carries -1 readings, POWERON and UN,
            // at the first sample's timestamp.
            events.Add(new Event(-1, EventType.SESSION_START, allsamples.First().MEASUREMENT_TIMESTAMP, strPowerState, strEventType, minRemain, percentRemain));

            // Within one sample the checks run in a fixed order: the readings first, so that
            // events from this sample already see them, then wake, sleep and power source. A
            // sample holding several of these yields several events with the same timestamp, in
            // that order.
            foreach (SampleData sample in allsamples)
            {
                //check for av min left
                if ( (list = sample.GetMetricsById( new Metrics[] { Metrics.BATTERY_MINUTES_REMAINING } ) ).Any())
                {
                    // A raw value equal to 0xFFFFFFFF is stored as -1.0 instead of being divided.
                    if ((0xFFFFFFFF == list[0].ival))
                    {
                        percentRemain = -1.0;
                    }
                    else
                    {
                        // Stored in percentRemain, which becomes the Event's
                        // battery_minutes_remaining argument; for example, 150 becomes 2.5.
                        percentRemain = list[0].ival / 60.0;
                    }
                }

                //check for av percent left
                if ((list = sample.GetMetricsById(new Metrics[] { Metrics.BATTERY_PERCENT_REMAINING })).Any())
                {
                    // Stored in minRemain, which becomes the Event's battery_percent_remaining
                    // argument.
                    minRemain = list[0].ival;
                }

                //check for power on
                if ((list = sample.GetMetricsById(new Metrics[] { Metrics.IS_OS_WAKEUP })).Any())
                {
                    strPowerState = "POWERON";
                    events.Add(new Event(order, EventType.OS_SSTATE_UP, sample.MEASUREMENT_TIMESTAMP, strPowerState, strEventType, minRemain, percentRemain));
                }

                //check for power off
                if ((list = sample.GetMetricsById(new Metrics[] { Metrics.IS_OS_GOING_TO_SLEEP })).Any())
                {
                    strPowerState = "POWEROFF";
                    events.Add(new Event(order, EventType.OS_SSTATE_DOWN, sample.MEASUREMENT_TIMESTAMP, strPowerState, strEventType, minRemain, percentRemain));
                    // Set after the sleep event is added, so that event still shows the previous
                    // label while later events show UN until the next POWER_SOURCE sample.
                    strEventType = "UN";
                }

                //check for charge state
                if ((list = sample.GetMetricsById(new Metrics[] { Metrics.POWER_SOURCE })).Any())
                {
                    EventType e = EventType.UNKNOWN;
                    switch (list[0].ival)
                    {
                        case 0: strEventType = "DC"; e = EventType.DC; break;
                        case 1: strEventType = "AC"; e = EventType.AC; break;
                        // Any other value jumps to the next sample: no event is added and
                        // strEventType keeps its previous label. Nothing is skipped because power
                        // source is the last check in the loop body.
                        default: continue;
                    }
                    events.Add(new Event(order, e, sample.MEASUREMENT_TIMESTAMP, strPowerState, strEventType, minRemain, percentRemain));
                }
            }
            // Uses the state left by the final sample, so it repeats the last known power state,
            // label and readings.
            events.Add(new Event(order, EventType.SESSION_END, allsamples.Last().MEASUREMENT_TIMESTAMP, strPowerState, strEventType, minRemain, percentRemain));


            // Consolidate must run before AddDurations so that each duration spans only to the
            // next event that is kept.
            Consolidate(events);
            AddDurations(events, options);
            LogEvents(events, options);
        }

        /// <summary>
        /// Returns false when the header lookup or the file write throws, and true otherwise. The
        /// session row header, not SystemGuid, becomes the first column of every row.
        /// </summary>
        private bool LogEvents(List<Event> events, AnalyzerTaskExecutionOptions options)
        {
            string system_guid = options.SystemGuid;
            string DataLocation = options.CollectorDataLocation;
            string filePath;

            using (var dbQueryEngine = new DBQueryEngine())
            {
                try
                {
                    // This connection is used only to read the header and is closed before the
                    // rows are built.
                    dbQueryEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                    string SessionHeader;
                    dbQueryEngine.GetV8RowHeader(options.SystemGuid, out SessionHeader);
                    system_guid = SessionHeader;
                    dbQueryEngine.CloseDBConnection();
                }
                catch (Exception ex)
                {
                    this.LogAtlMessage(LogLevel.Error,
                                  AtlErrorCodes.TASK_EXE_FAILED,
                                  "Exception in getting row headers: " + ex.ToString(),
                                  FILE_PREFIX);
                    return false;
                }
                
            }
            try
            {
                StringBuilder sb = new StringBuilder();

                foreach (Event E in events)
                {
                    // Columns are: header, report-formatted time, POWERON/POWEROFF, AC/DC/UN,
                    // duration in seconds, battery_minutes_remaining, then
                    // battery_percent_remaining. The minutes column comes before the percent
                    // column.
                    sb.Append(system_guid).Append(CommonHelper.Delimiter);
                    sb.Append(CommonHelper.ToDCAReportString(E.time)).Append(CommonHelper.Delimiter);
                    sb.Append(E.System_power_state).Append(CommonHelper.Delimiter);
                    sb.Append(E.Event_type).Append(CommonHelper.Delimiter);
                    sb.Append(E.duration).Append(CommonHelper.Delimiter);
                    sb.Append(E.battery_minutes_remaining).Append(CommonHelper.Delimiter);
                    sb.Append(E.battery_percent_remaining).AppendLine();
                }

                string file = CommonHelper.GenerateDCAStandardFilename(FILE_PREFIX, ".V8", "_");
                filePath = Path.Combine(DataLocation, file);

                // The file is written only when at least one row was built. new UTF8Encoding()
                // writes no byte-order mark.
                if (sb.ToString().Length > 0)
                {
                    File.WriteAllText(filePath, sb.ToString(), new UTF8Encoding());
                }
            }
            catch (Exception e)
            {
                this.LogAtlMessage(LogLevel.Error,
                                    AtlErrorCodes.NO_EVENTS_FOUND,
                                    "Exception in logging events: " + e.ToString(),
                                    FILE_PREFIX);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gives each event the number of seconds until the next event. The last event instead runs
        /// to the time held in the last field of the session row header.
        /// </summary>
        private void AddDurations(List<Event> breakpoints, AnalyzerTaskExecutionOptions options)
        {
            // Fields in the row header are split on the character with code 1, and only the last
            // field is used.
            const char delimiter = (char)1;

            using (var dbQueryEngine = new DBQueryEngine())
            {
                try
                {
                    dbQueryEngine.InitDBConnection(options.IdcDatabaseFilename, options.Logger);

                    string dataHeader = null;
                    dbQueryEngine.GetV8RowHeader(options.SystemGuid, out dataHeader);


                    Event startPoint = breakpoints.First();
                    foreach (Event endPoint in breakpoints.Skip(1))
                    {
                        // For example, events at 10:00:00 and 10:05:00 give the first one 300.
                        startPoint.duration = (endPoint.time - startPoint.time).TotalSeconds;
                        startPoint = endPoint;
                    }
                    // If the header is null or empty, the last event keeps a duration of 0, the
                    // default for a double.
                    if (!string.IsNullOrEmpty(dataHeader))
                    {
                        string[] headers = dataHeader.Split(new[] { delimiter });

                        // Convert.ToDateTime throws when the last field cannot be parsed. The
                        // catch below logs this, and the durations already set are kept.
                        startPoint.duration = (Convert.ToDateTime(headers.Last()) - startPoint.time).TotalSeconds;
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and not rethrown, so Execute goes on to LogEvents with
                    // whatever durations were filled in.
                    this.LogAtlMessage(LogLevel.Error,
                                         AtlErrorCodes.SOURCE_LOGS_READ_ERR,
                                         "Exception in AddDurations(): " + ex.ToString(),
                                         FILE_PREFIX);                 
                }
            }
        }

        /// <summary>
        /// Removes one event from any pair that lies less than 10 seconds apart. OS wake or sleep
        /// events are kept over all others, AC/DC events over session markers, and a pair matching
        /// neither rule, such as SESSION_START and SESSION_END, stays intact. After the pass that
        /// removes nothing, a SESSION_END still at the end of the list is dropped.
        /// </summary>
        private void Consolidate(List<Event> breakpoints)
        {
            Event prev_evnt = breakpoints.First();
            Event next_evnt;

            // Captured on entry so that a single removal made in this call is detected below.
            int start_size = breakpoints.Count;

            foreach(Event curr_evnt in breakpoints.Skip(1))
            {
                next_evnt = curr_evnt;

                TimeSpan diff = next_evnt.time - prev_evnt.time;
                // Example: OS_SSTATE_UP at 100 s and DC at 104 s are 4 s apart, so the DC event is
                // removed. A SESSION_START at 0 s followed by AC at 3 s loses the SESSION_START.
                if (diff < TimeSpan.FromSeconds(10))
                {
                    if (next_evnt.event_type == EventType.OS_SSTATE_UP || next_evnt.event_type == EventType.OS_SSTATE_DOWN)
                        breakpoints.Remove(prev_evnt);
                    else if (prev_evnt.event_type == EventType.OS_SSTATE_UP || prev_evnt.event_type == EventType.OS_SSTATE_DOWN)
                        breakpoints.Remove(next_evnt);

                    else if (next_evnt.event_type == EventType.AC || next_evnt.event_type == EventType.DC)
                        breakpoints.Remove(prev_evnt); 
                    else if (prev_evnt.event_type == EventType.AC || prev_evnt.event_type == EventType.DC)
                        breakpoints.Remove(next_evnt);
                    
                    if (breakpoints.Count < start_size)   //if we removed anything, consolidate the list again
                    {
                        // The recursive call rescans the shortened list from the front. Returning
                        // right away means this call never resumes enumerating the list it has
                        // just changed.
                        Consolidate(breakpoints);
                        //break out if we just started another conolidate (already striped breakpoints)
                        return;
                    }
                }
                prev_evnt = next_evnt;
            }
            //make sure the last event is not a sesstion end, just incase there were 2 breakpoints removed
            if (breakpoints.Last().event_type == EventType.SESSION_END)
                breakpoints.RemoveAt(breakpoints.Count - 1);
        }
    }
    /// <summary>
    /// Kinds of timeline entries. UNKNOWN is only the placeholder assigned before the POWER_SOURCE
    /// switch.
    /// </summary>
    enum EventType
    {
        SESSION_START,
        SESSION_END,
        AC,
        DC,
        OS_SSTATE_UP,
        OS_SSTATE_DOWN,
        UNKNOWN,
    };

    /// <summary>
    /// One timeline entry; duration stays 0 until AddDurations sets it.
    /// </summary>
    class Event
    {
        /// <summary>
        /// event_type holds the enum kind used by Consolidate, while Event_type holds the AC/DC/UN
        /// text that is written to the file.
        /// </summary>
        public EventType event_type { get; set; }
        public System.DateTime time { get; set; }
        public int order { get; set; }
        /// <summary>
        /// Holds POWERON or POWEROFF, as set by the wake and sleep checks in Execute.
        /// </summary>
        public string System_power_state;
        public string Event_type;
        public float battery_percent_remaining;
        public double battery_minutes_remaining;
        public double duration;     //seconds setup in execute after we figure out when the following event started
        public Event(int order, EventType event_type, DateTime time, string System_power_state, string Event_type, float battery_percent_remaining, double battery_minutes_remaining)
        {
            this.order = order;
            this.event_type = event_type;
            this.time = time;
            this.System_power_state = System_power_state;
            this.Event_type = Event_type;
            this.battery_percent_remaining = battery_percent_remaining;
            this.battery_minutes_remaining = battery_minutes_remaining;
        }

    }
}
