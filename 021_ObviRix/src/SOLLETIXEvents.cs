/*
 * Reads the SOLLETIX provider's ETW records (event ids 1, 2, 4 and 5) from the collector's
 * SOLLETIXSession*.etl files, limited to the database's open/close window, and writes them out as
 * several data tables. Analyze drives the run: it opens the database, loads limits through
 * GetConfigValues, reads each record and passes its payload to ProcessSOLLETIXEvent.
 * ProcessSOLLETIXEvent sorts records into instance lists by event id and pairs each type-5 EVENT
 * record with the EVENTDATA record that must follow it. Analyze then derives error counts, per-day
 * event windows, temperature samples around each event and an event-loss bit mask, and writes each
 * result through DBQueryEngine.logDataTableResults under the database's row-header prefix.
 */
using Intel.SUR.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Data;
using System.Globalization;
using System.Linq;


namespace ObviRix
{
    /// <summary>
    /// Holds the per-run state. The lists are filled by ProcessSOLLETIXEvent and read later in
    /// Analyze, so ProcessSOLLETIXEvent must run for every record before the aggregation steps.
    /// Nothing in the class clears the lists, so one instance keeps the data from every call made
    /// on it.
    /// </summary>
    public class SOLLETIXEvents
    {
        /// <summary>
        /// Provider GUID. Analyze passes it to the event query and also checks it again on each
        /// record before that record is processed.
        /// </summary>
        public const string SolletixGuid = "7B226F2A-5012-4D8B-9139-A98307943BA5";
        /// <summary>
        /// Filename prefixes for the output tables, one per table written in Analyze. The Version
        /// prefix is also the initial value of uniqueid, which GetV8RowHeader then overwrites.
        /// </summary>
        public const string SolletixEventsFilePrefix_Version = "V8_1_SOLLETIX_VERSION";
        public const string SolletixEventsFilePrefix_Policy = "V8_1_SOLLETIX_POLICY";
        public const string SolletixEventsFilePrefix_Error = "V8_1_SOLLETIX_ERROR";
        public const string SolletixEventsFilePrefix_Events = "V8_1_SOLLETIX_EVENTS";
        public const string SolletixEventsFilePrefix_Data = "V8_1_SOLLETIX_DATA";
        public const string SolletixEventsFilePrefix_EventInfo = "V8_1_SOLLETIX_EVENTINFO";
        /// <summary>
        /// Returned by ProcessSOLLETIXEvent when a payload is null or holds an empty item. Analyze
        /// compares against it to set the bad-events flag.
        /// </summary>
        private const short _retValInvalidEvent = -1;
        public const string KeyOpenTime = "OPEN_TIME_UTC";
        public const string KeyCloseTime = "CLOSE_TIME_UTC";

        /// <summary>
        /// Event 1 records, one entry per record, in read order.
        /// </summary>
        private List<SolletixVersion> _solletixVersion = new List<SolletixVersion>();
        /// <summary>
        /// Event 2 records, one entry per record, in read order.
        /// </summary>
        private List<SolletixPolicy> _solletixPolicy = new List<SolletixPolicy>();
        /// <summary>
        /// Event 5 records (types such as EVENT, EVENTDATA and ERROR) in arrival order. The pairing
        /// rules in ProcessSOLLETIXEvent and the trailing cleanup in Analyze both depend on this
        /// order, because they inspect and remove the last elements.
        /// </summary>
        private List<SolletixEventError> _solletixEventError = new List<SolletixEventError>();
        /// <summary>
        /// One entry per distinct (ParticipantName, Name, ValueType) among ERROR records, with its
        /// occurrence count. Analyze builds it after all files are read.
        /// </summary>
        private List<SolletixError> _solletixError = new List<SolletixError>();
        /// <summary>
        /// Event 4 samples. Their timestamps set the per-day windows, and the samples themselves
        /// are taken from here for the aggregated data.
        /// </summary>
        private List<SolletixData> _solletixData = new List<SolletixData>();
        /// <summary>
        /// Copies of event 4 samples that fall inside the ±3 minute window around each EVENT
        /// record. This list becomes the DATA table.
        /// </summary>
        private List<SolletixData> _dttaggregatedData = new List<SolletixData>();
        /// <summary>
        /// Set to 1 after a type-5 EVENT record is stored, so the next record is checked for a
        /// matching EVENTDATA. It is reset to 0 once that check runs.
        /// </summary>
        private short check_eventdata = 0;
        /// <summary>
        /// Becomes true on the first event 4 record and is never reset. Analyze builds per-day
        /// event data only when it is set.
        /// </summary>
        private bool has_event4_occurred = false;

        /// <summary>
        /// Effective limits for this run. GetConfigValues fills it with the defaults and then
        /// overrides them from policy.
        /// </summary>
        internal SolletixConfig solletixConfig = new SolletixConfig();

        /// <summary>
        /// Default per-event-id caps: 40000 records of event 4 and 2000 of event 5. This list is
        /// the starting config, and it is also the fallback Analyze uses when the active cap list
        /// has no entry for an id.
        /// </summary>
        private readonly static List<Dictionary<string, int>> DefaultMaxEventsCap = new List<Dictionary<string, int>>()
                                                                                        {
                                                                                            new Dictionary<string, int>
                                                                                                {
                                                                                                    { "EventId", 4 },
                                                                                                    { "MaxEventCount", 40000 }
                                                                                                },
                                                                                            new Dictionary<string, int>
                                                                                                {
                                                                                                    { "EventId", 5 },
                                                                                                    { "MaxEventCount", 2000 }
                                                                                                }
                                                                                        };

        /// <summary>
        /// 20 × 1024 × 1024 = 20971520 bytes. Used when policy gives no size or a size outside the
        /// accepted 4–40 MiB range.
        /// </summary>
        private int DefaultMaxSolletixEtlFileSize = 20971520; //20MB

        /// <summary>
        /// Validates one record's string payload and stores it in the list for its event id.
        /// Payload indexes are fixed per id: id 1 needs 2 items, id 2 needs 1, id 4 needs 4 and id
        /// 5 needs 5. It returns -1 for a null payload or any empty item, otherwise 0. An
        /// exception, such as a payload shorter than its id expects, is logged and also yields 0.
        /// badEvents is shared with the caller and counts across all files.
        /// </summary>
        public short ProcessSOLLETIXEvent(AnalyzerTask.AnalyzerTaskExecutionOptions options, String[] eventpayload, DateTime Ts, int event_id, ref int badEvents)
        {
            short retVal = 0;
            try
            {
                // A null or empty item rejects the whole record before any pairing check runs. If
                // an EVENT is waiting for its EVENTDATA, check_eventdata therefore stays 1, and
                // the next valid record is the one that settles it.
                if (eventpayload == null)
                {
                    badEvents++;
                    return _retValInvalidEvent;
                }
                foreach (string item in eventpayload)
                {
                    if (string.IsNullOrEmpty(item))
                    {
                        badEvents++;
                        return _retValInvalidEvent;
                    }
                }
                // The previous record was a type-5 EVENT. Unless this record is its EVENTDATA, the
                // EVENT just added is removed as the last element and counted as bad. For example,
                // EVENT followed by an event 4 record drops that EVENT. The current record is
                // still processed normally below.
                if (check_eventdata == 1)
                {
                    if (event_id != 5 || eventpayload[0] != "EVENTDATA")
                    {
                        _solletixEventError.RemoveAt(_solletixEventError.Count - 1);
                        badEvents++;
                    }
                    check_eventdata = 0;
                }
                // The event id checks are independent ifs, not else-ifs. Ids other than 1, 2, 4
                // and 5 pass validation and return 0 without storing anything.
                if (event_id == 1)
                {
                    SolletixVersion solletixVersion = new SolletixVersion(eventpayload[0], eventpayload[1], Ts);
                    _solletixVersion.Add(solletixVersion);
                }

                if (event_id == 2)
                {
                    SolletixPolicy solletixPolicy = new SolletixPolicy(eventpayload[0], Ts);
                    _solletixPolicy.Add(solletixPolicy);
                }

                // Setting the flag here lets Analyze skip the per-day grouping entirely when no
                // event 4 was ever seen.
                if (event_id == 4)
                {
                    if (has_event4_occurred == false)
                    {
                        has_event4_occurred = true;
                    }
                    SolletixData solletixData = new SolletixData(eventpayload[0], eventpayload[1], eventpayload[2], eventpayload[3], Ts);
                    _solletixData.Add(solletixData);
                }

                if (event_id == 5)
                {
                    // Only the EVENT type arms the pairing check. EVENTDATA, ERROR and other types
                    // are stored without it.
                    if (eventpayload[0] == "EVENT")
                    {
                        check_eventdata = 1;
                    }
                    SolletixEventError solletixEventError = new SolletixEventError(eventpayload[0], eventpayload[1], eventpayload[2], eventpayload[3], eventpayload[4], Ts);
                    _solletixEventError.Add(solletixEventError);
                }
            }
            catch (Exception e)
            {
                // The exception is logged and the method falls through to return 0, so the caller
                // does not treat this record as invalid.
                options.Logger.Log(Intel.SUR.Common.SvcLogger.LogLevel.error, "Exception in ProcessSOLLETIXEvent function " + e.ToString());
            }

            return retVal;
        }

        /// <summary>
        /// Resets solletixConfig to the defaults and then applies policy values that pass range
        /// checks. Each setting falls back independently: a bad file size keeps 20 MiB even when
        /// the caps are accepted, and the reverse. This must run before Analyze reads the caps and
        /// the size limit.
        /// </summary>
        public void GetConfigValues(AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {
            solletixConfig.MaxETLFileSize = DefaultMaxSolletixEtlFileSize;
            solletixConfig.SOLLETIXEventsCap = DefaultMaxEventsCap;
            // With no policy, policy object or SOLLETIX section, the defaults assigned above stay
            // in effect.
            if ((PolicyManager.Instance == null) || PolicyManager.Instance.Policy == null || PolicyManager.Instance.Policy.SolletixConfig == null)
            {
                options.Logger.Log(Intel.SUR.Common.SvcLogger.LogLevel.info, "SOLLETIX Config not found in policy. Use default values for Max ETL file size and Max Events cap");
                return;
            }
            Int32 policyMaxETLFileSize = PolicyManager.Instance.Policy.SolletixConfig.MaxETLFileSize;
            // Inclusive range of 4194304 to 41943040 bytes. A value outside it, such as 0 from a
            // missing setting, is ignored without a log entry and the default remains.
            if (policyMaxETLFileSize >= (4 * 1024 * 1024) && policyMaxETLFileSize <= (40 * 1024 * 1024))
            {
                solletixConfig.MaxETLFileSize = policyMaxETLFileSize;
                options.Logger.Log(Intel.SUR.Common.SvcLogger.LogLevel.info, String.Format("SOLLETIX policy max etl file size configuration set to: {0} bytes", this.solletixConfig.MaxETLFileSize));
            }

            Boolean inValidCapInput = false;
            List<Dictionary<string, int>> _solletixEventsCap = PolicyManager.Instance.Policy.SolletixConfig.SOLLETIXEventsCap;

            // Every entry must have a MaxEventCount from 1 to 60000. One bad entry rejects the
            // whole policy list and keeps the default caps for both ids. For example, caps of {4:
            // 50000, 5: 0} leave 40000/2000 in place. The indexer requires the key to exist, and
            // any throw reaches Analyze's catch.
            if (_solletixEventsCap != null)
            {
                foreach (Dictionary<string, int> dEntry in _solletixEventsCap)
                {
                    int maxEventCount = dEntry["MaxEventCount"];
                    if ((maxEventCount <= 0) || (maxEventCount > 60000))
                    {
                        inValidCapInput = true;
                        options.Logger.Log(Intel.SUR.Common.SvcLogger.LogLevel.info, "SOLLETIX config Max Event invlid policy input. Default event count will be used");
                    }
                }
                // The loop keeps checking after the first bad entry, so each bad entry logs its
                // own message, but one bad entry is enough to skip this assignment.
                if (inValidCapInput == false)
                {
                    solletixConfig.SOLLETIXEventsCap = _solletixEventsCap;
                    options.Logger.Log(Intel.SUR.Common.SvcLogger.LogLevel.info, "Getting SOLLETIX policy max event cap from Policy json");
                }
            }

        }

        /// <summary>
        /// Runs the whole extraction for one analysis period. The steps are: connect to the
        /// database, get the row-header prefix and open/close times, load limits, read every
        /// matching ETL file in the collector folder, compute the event-loss bits, aggregate
        /// errors, events and samples, and write the tables. Any early failure logs and returns
        /// before any file is written. An exception anywhere is logged by the outer catch, which
        /// can leave some tables already written.
        /// </summary>
        public void Analyze(AnalyzerTask.AnalyzerTaskExecutionOptions options, ObviRixTask task)
        {
            using (DBQueryEngine dQE = new DBQueryEngine())
            {
                ETWHelper eTWHelper = new ETWHelper(options.Logger);
                // Placeholder until GetV8RowHeader supplies the prefix used for every output file.
                // A null result stops the run.
                string uniqueid = SolletixEventsFilePrefix_Version;
                try
                {
                    bool retval = dQE.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                    if (retval == false)
                    {
                        task.LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.error, Intel.SUR.Common.SvcLogger.AtlErrorCodes.DataFileError, "SOLLETIX: Failed to init db", "");
                        return;
                    }
                    dQE.GetV8RowHeader(options.SystemGuid, out uniqueid);
                    if (uniqueid == null)
                    {
                        task.LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.error, Intel.SUR.Common.SvcLogger.AtlErrorCodes.DataFileError, "ObviRix: Empty db", "ObviRixTask");
                        return;
                    }
                    DateTime datetimeClosedUtc;
                    DateTime datetimeOpenedUtc;
                    retval = dQE.GetdbOpenCloseTimeUTC(out datetimeClosedUtc, out datetimeOpenedUtc);
                    if (retval == false)
                    {
                        task.LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.error, Intel.SUR.Common.SvcLogger.AtlErrorCodes.DataFileError, "SOLLETIX: Failed to retrieve db open/close time", "ObviRixTask");
                        return;
                    }

                    // The times are converted to local and later back to UTC with the round-trip
                    // "o" format for the query. The local values are also used as startTime.
                    DateTime datetimeClose = datetimeClosedUtc.ToLocalTime();
                    DateTime datetimeOpen = datetimeOpenedUtc.ToLocalTime();
                    GetConfigValues(options);
                    int maxEventFiveCount = 0;
                    int maxEventFourCount = 0;
                    // Picks the first cap whose EventId is 5 from the active list. If the list has
                    // no such entry, DefaultIfEmpty supplies the default of 2000. For example, a
                    // policy list with only an EventId 4 entry still gets 2000 here. The next line
                    // does the same for event 4 with a default of 40000.
                    maxEventFiveCount = solletixConfig.SOLLETIXEventsCap.Where(d => d["EventId"] == 5).Select(d => d["MaxEventCount"]).DefaultIfEmpty(DefaultMaxEventsCap.Where(d => d["EventId"] == 5).Select(d => d["MaxEventCount"]).First()).First();
                    maxEventFourCount = solletixConfig.SOLLETIXEventsCap.Where(d => d["EventId"] == 4).Select(d => d["MaxEventCount"]).DefaultIfEmpty(DefaultMaxEventsCap.Where(d => d["EventId"] == 4).Select(d => d["MaxEventCount"]).First()).First();

                    Guid solletixProviderId = new Guid(SolletixGuid);
                    // Only these ids are requested, which matches the ids ProcessSOLLETIXEvent
                    // stores and the XPath selectors built below.
                    int[] solletixFilterEventIdList = new int[] { 1, 2, 4, 5 };
                    string strLogQuerySql = null;
                    retval = eTWHelper.CreateEventQuery(solletixProviderId, solletixFilterEventIdList, datetimeOpen.ToUniversalTime().ToString("o"), datetimeClose.ToUniversalTime().ToString("o"), out strLogQuerySql);

                    if (retval == false)
                    {
                        task.LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.error, Intel.SUR.Common.SvcLogger.AtlErrorCodes.DataFileError, "SOLLETIX: Failed to create xml event query", "ObviRixTask");
                        return;
                    }
                    // The counters and flags below are shared across all files, so the event caps
                    // apply to the total over every file, not to each file.
                    int maxBufferViolation = 0;
                    int event5cnt = 0;
                    int event4cnt = 0;
                    int badEvents = 0;
                    bool badEventsMaxViolation = false;
                    bool event5MaxViolation = false;
                    bool event4MaxViolation = false;
                    short event_loss = 0;
                    DateTime startTime = datetimeOpen;
                    string solletixFileName = "";
                    DirectoryInfo _directoryInfo = new DirectoryInfo(options.CollectorDataLocation);
                    // The files are visited in the order GetFiles returns them. A file still in
                    // use is skipped with a warning, and its records are not read in this run.
                    foreach (FileInfo _file in _directoryInfo.GetFiles("SOLLETIXSession*.etl"))
                    {
                        solletixFileName = _file.FullName;
                        if (!File.Exists(solletixFileName))
                        {
                            task.LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.error, Intel.SUR.Common.SvcLogger.AtlErrorCodes.DataFileError, "ObviRix: etl file not found", "ObviRixTask");
                            continue;
                        }
                        if (CommonHelper.IsFileInUse(solletixFileName) == true)
                        {
                            task.LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.warning, Intel.SUR.Common.SvcLogger.AtlErrorCodes.DataFileError, "ObviRix: etl file currently in use.", solletixFileName.ToString());
                            continue;
                        }
                        long size = (new System.IO.FileInfo(solletixFileName)).Length;
                        // A file at or above the limit is still read fully. It only sets bit 1 of
                        // event_loss. For example, a 20971520-byte file against the default limit
                        // sets the bit.
                        if (size >= solletixConfig.MaxETLFileSize)
                        {
                            maxBufferViolation = 1;
                        }
                        EventLogQuery eventLogQuerySolletix = new EventLogQuery(solletixFileName, PathType.FilePath, strLogQuerySql);
                        using (EventLogReader eventLogReaderSolletix = new EventLogReader(eventLogQuerySolletix))
                        {
                            short retVal = 0;

                            EventLogRecord eventInstanceSolletix = (EventLogRecord)eventLogReaderSolletix.ReadEvent();
                            if (eventInstanceSolletix != null)
                            {
                                // Each record is disposed before the next ReadEvent call. The
                                // break paths below dispose it themselves before leaving the loop.
                                while (eventInstanceSolletix != null)
                                {


                                    IList<object> propertyValues;
                                    string[] datapath = null;
                                    string[] path = { };

                                    // filter SOLLETIX events which are not required and get the eventData accordingly
                                    if (eventInstanceSolletix.Id == 1)
                                    {
                                        datapath = new string[2];
                                        datapath[0] = "Event/EventData/Data[@Name='Scope']";
                                        datapath[1] = "Event/EventData/Data[@Name='Version']";
                                    }
                                    else if (eventInstanceSolletix.Id == 2)
                                    {
                                        datapath = new string[1];
                                        datapath[0] = "Event/EventData/Data[@Name='PolicyName']";
                                    }
                                    else if (eventInstanceSolletix.Id == 4)
                                    {
                                        datapath = new string[4];
                                        datapath[0] = "Event/EventData/Data[@Name='ParticipantName']";
                                        datapath[1] = "Event/EventData/Data[@Name='Name']";
                                        datapath[2] = "Event/EventData/Data[@Name='Value']";
                                        datapath[3] = "Event/EventData/Data[@Name='ValueType']";
                                        event4cnt = event4cnt + 1;
                                    }
                                    else if (eventInstanceSolletix.Id == 5)
                                    {
                                        datapath = new string[5];
                                        datapath[0] = "Event/EventData/Data[@Name='Type']";
                                        datapath[1] = "Event/EventData/Data[@Name='ParticipantName']";
                                        datapath[2] = "Event/EventData/Data[@Name='Name']";
                                        datapath[3] = "Event/EventData/Data[@Name='Value']";
                                        datapath[4] = "Event/EventData/Data[@Name='ValueType']";
                                        event5cnt = event5cnt + 1;
                                    }

                                    // A count is raised before its cap is checked, so the record
                                    // that goes one past the cap is dropped and the read stops.
                                    // With a cap of 2000, the 2001st event 5 triggers the break,
                                    // leaving 2000 processed. The outer loop then stops reading
                                    // further files too.
                                    if (event5cnt > maxEventFiveCount)
                                    {
                                        event5MaxViolation = true;
                                        options.Logger.Log(Intel.SUR.Common.SvcLogger.LogLevel.info, string.Format("SOLLETIX Event Id {0} threshold reached...", 5));
                                        eventInstanceSolletix.Dispose();
                                        break;
                                    }
                                    if (event4cnt > maxEventFourCount)
                                    {
                                        event4MaxViolation = true;
                                        options.Logger.Log(Intel.SUR.Common.SvcLogger.LogLevel.info, string.Format("SOLLETIX Event Id {0} threshold reached...", 4));
                                        eventInstanceSolletix.Dispose();
                                        break;
                                    }

                                    EventLogPropertySelector publisherMetadataPropertySelector = new EventLogPropertySelector(datapath);

                                    // Filter SOLLETIX events by ID
                                    if (eventInstanceSolletix.ProviderId == solletixProviderId && (eventInstanceSolletix.Id == 1 || eventInstanceSolletix.Id == 2 || eventInstanceSolletix.Id == 4 || eventInstanceSolletix.Id == 5))
                                    {
                                        propertyValues = eventInstanceSolletix.GetPropertyValues(publisherMetadataPropertySelector);
                                        int count = propertyValues.Count;
                                        List<String> dataList = new List<String>();

                                        for (int i = 0; i < count; i++)
                                        {
                                            // Every selected property is cast to string. An empty
                                            // value then makes ProcessSOLLETIXEvent reject the
                                            // record.
                                            dataList.Add((string)propertyValues[i]);
                                        }
                                        path = dataList.ToArray();
                                        DateTime? ts = eventInstanceSolletix.TimeCreated;
                                        // Records without a creation time are skipped entirely.
                                        // They are neither stored nor counted as bad.
                                        if (ts.HasValue)
                                        {
                                            DateTime eventTs = (DateTime)ts;
                                            retVal = ProcessSOLLETIXEvent(options, path, eventTs, eventInstanceSolletix.Id, ref badEvents);
                                            // One invalid record is enough to set bit 2 of
                                            // event_loss. Records removed by the EVENT/EVENTDATA
                                            // pairing only raise badEvents, which the bit check
                                            // below also covers.
                                            if (retVal == _retValInvalidEvent)
                                            {
                                                badEventsMaxViolation = true;
                                            }
                                        }
                                    }
                                    eventInstanceSolletix.Dispose();
                                    eventInstanceSolletix = (EventLogRecord)eventLogReaderSolletix.ReadEvent();
                                }
                            }
                        }
                        if (event5MaxViolation || event4MaxViolation)
                        {
                            break;
                        }
                    }

                    //Buffer Overflow
                    if (maxBufferViolation > 0)
                    {
                        event_loss = 1;
                    }
                    //Bad Events
                    if (badEventsMaxViolation || badEvents > 0)
                    {
                        event_loss = (short)(event_loss | 0x02);
                    }
                    //Max Configured Event violation
                    if (event5MaxViolation || event4MaxViolation)
                    {
                        event_loss = (short)(event_loss | 0x04);
                    }

                    //Get 5/5 SolletixEventErrors
                    var SolletixEventErrorsOfInterest = new List<SolletixEventError>();
                    // Only ERROR-type event 5 records feed the error summary. EVENT and EVENTDATA
                    // records go to the event tables instead.
                    SolletixEventErrorsOfInterest = _solletixEventError.Where(s => s.Type == "ERROR").ToList();

                    // Groups ERROR records by (ParticipantName, Name, ValueType). The inner
                    // Take(1) makes each group produce exactly one row, carrying the group's size
                    // as Count. For example, three ERROR records sharing all three fields become
                    // one SolletixError with Count 3.
                    var averageEventErrorData =
                          from v in SolletixEventErrorsOfInterest
                          group v by new { v.ParticipantName, v.Name, v.ValueType } into group1
                          from v1 in
                              (from v1 in group1 select v1).Take(1)
                          select new
                          {
                              ParticipantName = group1.Key.ParticipantName,
                              Name = group1.Key.Name,
                              ValueType = group1.Key.ValueType,
                              Count = group1.Count()
                          };

                    foreach (var c in averageEventErrorData.ToList())
                    {
                        SolletixError solletixError = new SolletixError(c.ParticipantName, c.Name, c.ValueType, c.Count);
                        _solletixError.Add(solletixError);
                    }

                    // Cleans up the tail of the list after all files are read. A final EVENT never
                    // received its EVENTDATA, so it is dropped. A final EVENTDATA is dropped
                    // together with its preceding EVENT only when that EVENT is named
                    // DomainTemperatureThresholdCrossed. This runs after the error summary, so
                    // ERROR counts are unaffected.
                    if (_solletixEventError.Count > 0)
                    {
                        SolletixEventError lastElement = _solletixEventError.Last();
                        if (lastElement.Type == "EVENT")
                        {
                            _solletixEventError.RemoveAt(_solletixEventError.Count - 1);
                        }
                        if (lastElement.Type == "EVENTDATA")
                        {
                            // Both removals take the current last element, first the EVENTDATA and
                            // then the EVENT now at the end, so the two must stay in this order.
                            if (_solletixEventError.Count >= 2)
                            {
                                SolletixEventError secondLastElement = _solletixEventError[_solletixEventError.Count - 2];
                                if (secondLastElement.Type == "EVENT")
                                {
                                    if (secondLastElement.Name == "DomainTemperatureThresholdCrossed")
                                    {
                                        _solletixEventError.RemoveAt(_solletixEventError.Count - 1);
                                        _solletixEventError.RemoveAt(_solletixEventError.Count - 1);
                                    }
                                }
                            }
                        }
                    }

                    //Event key data - macro V8_3_SOLLETIX_EVENTS
                    var eventdata = new List<SolletixEventError>();

                    if (has_event4_occurred == true)
                    {
                        CultureInfo invariantCulture = CultureInfo.InvariantCulture;
                        // Groups event 4 timestamps by calendar date and emits each day's earliest
                        // and latest time in turn. The list is therefore [min1, max1, min2, max2,
                        // ...], and the loop below reads it two entries at a time. For example,
                        // samples at 08:00, 12:00 and 17:00 on one day give [08:00, 17:00].
                        var groupedWithMinMax1 =
                                               from row2 in _solletixData.Select(row => row.Ts)
                                               group row2 by row2.Date into g
                                               let pairs = new[] { g.Min(), g.Max() }
                                               from d in pairs
                                               select d;


                        var dttdata_day_start_end1 = groupedWithMinMax1.ToList();

                        if (dttdata_day_start_end1.Count % 2 != 0)
                        {
                            task.LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.info, Intel.SUR.Common.SvcLogger.AtlErrorCodes.InvalidData, "SOLLETIX: We didn't get both start and end times for event 4!", "ObviRixTask");
                        }
                        if (dttdata_day_start_end1.Count == 0)
                        {
                            task.LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.info, Intel.SUR.Common.SvcLogger.AtlErrorCodes.InvalidData, "SOLLETIX: _solletixData_day_start_end data is empty!", "ObviRixTask");
                        }
                        // Each day's window is inclusive at both ends. With samples from 08:00 to
                        // 17:00, an EVENT at 12:00 is kept and one at 18:00 is dropped. Event 5
                        // records on a day with no event 4 samples are never included.
                        for (int i = 0; i < dttdata_day_start_end1.Count; i += 2)
                        {
                            DateTime started_at = dttdata_day_start_end1[i];
                            DateTime ended_at = dttdata_day_start_end1[i + 1];
                            var EventDataList = _solletixEventError.Where(s => (s.Type == "EVENT" || s.Type == "EVENTDATA") && s.Ts >= started_at && s.Ts <= ended_at).ToList();
                            foreach (SolletixEventError SOLLETIX in EventDataList)
                            {
                                SolletixEventError solletixEvent = new SolletixEventError(SOLLETIX.Type, SOLLETIX.ParticipantName, SOLLETIX.Name, SOLLETIX.Value, SOLLETIX.ValueType, SOLLETIX.Ts);
                                eventdata.Add(solletixEvent);

                            }
                            // eventdata accumulates across days, so this message is logged only
                            // while no earlier window has added anything.
                            if (eventdata.Count == 0)
                            {
                                task.LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.info, Intel.SUR.Common.SvcLogger.AtlErrorCodes.InvalidData, "SOLLETIX: Final Cloned Event SOLLETIX List is empty!", "ObviRixTask");
                            }
                        }
                    }

                    //Event aggregated temperature data - macro V8_3_SOLLETIX_DATA

                    var eventErrors = new List<SolletixEventError>();
                    // Only EVENT records anchor sample windows. Their EVENTDATA partners appear in
                    // the EVENTS table but add no samples.
                    eventErrors = eventdata.Where(s => s.Type == "EVENT").ToList();
                    DateTime previouseventTs = default(DateTime);

                    // For each EVENT, copies the event 4 samples in (Ts − 3 min, Ts + 3 min]. When
                    // the previous window ended later than this one starts, the lower bound moves
                    // up to that end, so overlapping windows do not copy a sample twice. For
                    // example, EVENTs at 10:00 and 10:04 give (09:57, 10:03] and then (10:03,
                    // 10:07].
                    foreach (SolletixEventError eventError in eventErrors)
                    {
                        DateTime eventTs = eventError.Ts;
                        // start with some padding on each side ...
                        DateTime minuseventTs = eventTs.AddMinutes(-3);
                        DateTime pluseventTs = eventTs.AddMinutes(3);
                        // but make sure we don't extend the current interval backwards in time.
                        if (previouseventTs > minuseventTs)
                        {
                            minuseventTs = previouseventTs;
                        }
                        var c =
                            from r in _solletixData
                            where r.Ts > minuseventTs && r.Ts <= pluseventTs
                            select r;

                        // Each window's end is stored as the next window's lower bound. The first
                        // window uses default(DateTime), which never exceeds its start.
                        previouseventTs = pluseventTs;
                        foreach (SolletixData s in c)
                        {
                            SolletixData temp = new SolletixData(s.ParticipantName, s.Name, s.Value, s.ValueType, s.Ts);
                            _dttaggregatedData.Add(temp);
                        }
                    }

                    // The EVENTINFO table holds a single EventLoss row. It is written only when
                    // version, policy or event 5 records exist, so event 4 data alone does not
                    // produce it.
                    if (_solletixVersion.Count > 0 ||
                         _solletixEventError.Count > 0 ||
                         _solletixPolicy.Count > 0)
                    {
                        DataTable solletixDt_Event_Index = new DataTable();
                        solletixDt_Event_Index.Columns.Add("EventLoss", typeof(Int16));
                        DataRow solletixRow_Event_Index = solletixDt_Event_Index.NewRow();
                        solletixRow_Event_Index[0] = event_loss;
                        solletixDt_Event_Index.Rows.Add(solletixRow_Event_Index);

                        LogQueryResultsConfig EventIndex = new LogQueryResultsConfig();
                        EventIndex.Prefix = uniqueid;
                        EventIndex.DirectoryPath = options.CollectorDataLocation;
                        EventIndex.FilenamePrefix = SolletixEventsFilePrefix_EventInfo;
                        dQE.logDataTableResults(EventIndex, solletixDt_Event_Index);

                    }
                    //Build SOLLETIX Version table

                    DataTable solletixDt_version = new DataTable();
                    // Timestamps are written in UTC with microsecond precision, here and in the
                    // EVENTS and DATA tables. The POLICY table uses whole seconds.
                    solletixDt_version.Columns.Add("Ts", typeof(String));
                    solletixDt_version.Columns.Add("Scope ", typeof(String));
                    solletixDt_version.Columns.Add("Version", typeof(String));

                    foreach (SolletixVersion s in _solletixVersion)
                    {
                        DataRow solletixRow_version = solletixDt_version.NewRow();
                        solletixRow_version[0] = s.Ts.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.ffffff");
                        solletixRow_version[1] = s.Scope;
                        solletixRow_version[2] = s.Version;
                        solletixDt_version.Rows.Add(solletixRow_version);

                    }

                    // The VERSION table is written even when it has no rows. The POLICY, ERROR and
                    // EVENTS tables below behave the same way.
                    LogQueryResultsConfig Config_version = new LogQueryResultsConfig();
                    Config_version.Prefix = uniqueid;
                    Config_version.DirectoryPath = options.CollectorDataLocation;
                    Config_version.FilenamePrefix = SolletixEventsFilePrefix_Version;
                    dQE.logDataTableResults(Config_version, solletixDt_version);

                    // Build SOLLETIX Policy table
                    DataTable solletixDt_Policy = new DataTable();
                    solletixDt_Policy.Columns.Add("Ts", typeof(String));
                    solletixDt_Policy.Columns.Add("PolicyName ", typeof(String));

                    foreach (SolletixPolicy p in _solletixPolicy)
                    {
                        DataRow solletixRow_Policy = solletixDt_Policy.NewRow();
                        solletixRow_Policy[0] = p.Ts.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
                        solletixRow_Policy[1] = p.PolicyName;
                        solletixDt_Policy.Rows.Add(solletixRow_Policy);

                    }

                    LogQueryResultsConfig Config_Policy = new LogQueryResultsConfig();
                    Config_Policy.Prefix = uniqueid;
                    Config_Policy.DirectoryPath = options.CollectorDataLocation;
                    Config_Policy.FilenamePrefix = SolletixEventsFilePrefix_Policy;
                    dQE.logDataTableResults(Config_Policy, solletixDt_Policy);

                    // Build SOLLETIX Event Error
                    DataTable solletixDt_EventError = new DataTable();
                    solletixDt_EventError.Columns.Add("ParticipantName ", typeof(String));
                    solletixDt_EventError.Columns.Add("Name", typeof(String));
                    solletixDt_EventError.Columns.Add("ValueType", typeof(String));
                    solletixDt_EventError.Columns.Add("Count", typeof(String));

                    // One row per distinct error combination, with its count from the grouping
                    // above.
                    foreach (SolletixError s in _solletixError)
                    {
                        DataRow solletixRow_EventError = solletixDt_EventError.NewRow();
                        solletixRow_EventError[0] = s.ParticipantName;
                        solletixRow_EventError[1] = s.Name;
                        solletixRow_EventError[2] = s.ValueType;
                        solletixRow_EventError[3] = s.Count;
                        solletixDt_EventError.Rows.Add(solletixRow_EventError);

                    }

                    LogQueryResultsConfig Config_Error = new LogQueryResultsConfig();
                    Config_Error.Prefix = uniqueid;
                    Config_Error.DirectoryPath = options.CollectorDataLocation;
                    Config_Error.FilenamePrefix = SolletixEventsFilePrefix_Error;
                    dQE.logDataTableResults(Config_Error, solletixDt_EventError);

                    //Build SOLLETIX Event Data
                    DataTable solletixDt_Events = new DataTable();
                    solletixDt_Events.Columns.Add("Ts", typeof(String));
                    solletixDt_Events.Columns.Add("Type", typeof(String));
                    solletixDt_Events.Columns.Add("ParticipantName ", typeof(String));
                    solletixDt_Events.Columns.Add("Name", typeof(String));
                    solletixDt_Events.Columns.Add("Value", typeof(String));
                    solletixDt_Events.Columns.Add("ValueType", typeof(String));

                    // Copies of the EVENT and EVENTDATA records that fell inside a day's event 4
                    // window, in window order.
                    foreach (SolletixEventError s in eventdata)
                    {
                        DataRow solletixRow_Events = solletixDt_Events.NewRow();
                        solletixRow_Events[0] = s.Ts.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.ffffff");
                        solletixRow_Events[1] = s.Type;
                        solletixRow_Events[2] = s.ParticipantName;
                        solletixRow_Events[3] = s.Name;
                        solletixRow_Events[4] = s.Value;
                        solletixRow_Events[5] = s.ValueType;
                        solletixDt_Events.Rows.Add(solletixRow_Events);

                    }

                    LogQueryResultsConfig Config_Events = new LogQueryResultsConfig();
                    Config_Events.Prefix = uniqueid;
                    Config_Events.DirectoryPath = options.CollectorDataLocation;
                    Config_Events.FilenamePrefix = SolletixEventsFilePrefix_Events;
                    dQE.logDataTableResults(Config_Events, solletixDt_Events);

                    //Build SOLLETIX aggregated Temperature Data
                    DataTable solletixDt_tempdata = new DataTable();
                    solletixDt_tempdata.Columns.Add("Ts", typeof(String));
                    solletixDt_tempdata.Columns.Add("ParticipantName ", typeof(String));
                    solletixDt_tempdata.Columns.Add("Name", typeof(String));
                    solletixDt_tempdata.Columns.Add("Value", typeof(String));
                    solletixDt_tempdata.Columns.Add("ValueType", typeof(String));

                    foreach (SolletixData s in _dttaggregatedData)
                    {
                        DataRow solletixRow_Data = solletixDt_tempdata.NewRow();
                        solletixRow_Data[0] = s.Ts.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.ffffff");
                        solletixRow_Data[1] = s.ParticipantName;
                        solletixRow_Data[2] = s.Name;
                        solletixRow_Data[3] = s.Value;
                        solletixRow_Data[4] = s.ValueType;
                        solletixDt_tempdata.Rows.Add(solletixRow_Data);

                    }

                    // When no samples were gathered, the run logs and returns without writing the
                    // DATA table. The other tables have already been written by this point.
                    if (solletixDt_tempdata.Rows.Count == 0)
                    {
                        task.LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.info, Intel.SUR.Common.SvcLogger.AtlErrorCodes.InvalidData, "SOLLETIX: No events happened during this analysis period", "ObviRixTask");
                        return;
                    }
                    LogQueryResultsConfig SOLLETIX_tempdata = new LogQueryResultsConfig();
                    SOLLETIX_tempdata.Prefix = uniqueid;
                    SOLLETIX_tempdata.DirectoryPath = options.CollectorDataLocation;
                    SOLLETIX_tempdata.FilenamePrefix = SolletixEventsFilePrefix_Data;
                    dQE.logDataTableResults(SOLLETIX_tempdata, solletixDt_tempdata);

                }
                catch (Exception e)
                {
                    // Only the message text is logged, without the stack trace. The run ends here,
                    // and any tables already written stay on disk.
                    task.LogAtlMessage(Intel.SUR.Common.SvcLogger.LogLevel.error, Intel.SUR.Common.SvcLogger.AtlErrorCodes.UnhandledException, "Exception while running ObviRixTask: " + e.Message, "ObviRixTask");
                }
            }
        }
    }
}
