/*
 * Reads CAPI binary events from CAPISession*.etl files, decodes each blob into per-parameter rows,
 * and reports how often each API was called in each time window. Analyze drives the flow: it gets
 * the output prefix and the data window from the database, loads limits through GetConfigValues,
 * and passes each matching event's bytes to ParseCAPIEvent, which appends rows to _capiPropsList.
 * Analyze then keeps one row per API call and counts calls by API name in consecutive windows into
 * _capiAggrApiList. It writes these as a table with one event-loss status for all rows. The lists
 * belong to each instance, but the API instance counter is static and keeps rising across
 * instances.
 */
using System;
using System.Collections.Generic;
using AnalyzerTask;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Text;
using Intel.SUR.Common;
using System.IO;
using System.Data;

namespace CapiEtlAnalyzer
{
    // Constants same as defined in header CAPIETWChains.h
    public enum Constants
    {
        /// <summary>
        /// Upper bound on parameter blocks per event. With 64-byte blocks after a 64-byte fixed
        /// header, eight blocks end at byte 64 + 8*64 = 576, which is MaxBlobSize.
        /// </summary>
        MaxParams = 8,
        MaxBlobSize = 576,
        /// <summary>
        /// Required value of byte 0 of each blob; any other value makes ParseCAPIEvent return the
        /// incorrect-version code.
        /// </summary>
        EventVersion1 = 16,
        /// <summary>
        /// Fixed header layout: byte 0 is the version, bytes 1-58 the API name, byte 59 the
        /// parameter count and bytes 60-63 the return value. Parameter blocks start right after it.
        /// </summary>
        FixedEventPayloadSize = 64,
        /// <summary>
        /// Size of each parameter block. Within a block, bytes 0-54 hold the name, byte 55 the type
        /// and bytes 56-63 the value.
        /// </summary>
        VarEventPayloadSize = 64,
        ApiNameSize = 58,
        ParamNameSize = 55,
        ParamValueSize = 8,
        ApiNameOffset = 1,
        /// <summary>
        /// Derived offsets: 1 + 58 = 59 for the count and 59 + 1 = 60 for the return value.
        /// </summary>
        ParamCountOffset = ApiNameOffset + ApiNameSize,
        RetvalOffset = ParamCountOffset + sizeof(byte),
        /// <summary>
        /// This offset and the next are relative to the start of a parameter block, not to the
        /// start of the blob.
        /// </summary>
        ParamTypeOffset = 55,
        ParamValueOffset = 56,
        MaxRows = 36000, //10 apis/repeated every second for 1 hour
        /// <summary>
        /// Upper bound, in minutes (one day), for an aggregation window taken from policy.
        /// </summary>
        MaxAnalyzePeriodMins = 1440,
    }
    /// <summary>
    /// One decoded parameter of one API call. A call with no parameters gets a single row whose
    /// name and value are null.
    /// </summary>
    public class CapiPropsRow
    {
        public DateTime Ts;
        public int ApiInstanceId;
        public string ApiName;
        public Int64 ReturnValue;
        public string ParamName;
        public CapiETLParamTypes ParamType;
        public string ParamValue;
        /// <summary>
        /// Maps the wire type onto the three ETL value kinds. All four integer types become
        /// ETLInt64, so 32-bit and unsigned values share one kind. Everything else becomes
        /// InvalidVal, including InvalidVal from parameterless calls and the name-string type.
        /// </summary>
        public CapiPropsRow(int instance, string apiName, string paramName, CapiParamTypes paramType,
            string value, Int64 returnValue, DateTime ts)
        {
            Ts = ts;
            ApiInstanceId = instance;
            ApiName = apiName;
            ReturnValue = returnValue;
            ParamName = paramName;
            ParamValue = value;
            switch(paramType)
            {
                case CapiParamTypes.CapiParamInt32:
                case CapiParamTypes.CapiParamInt64:
                case CapiParamTypes.CapiParamUint32:
                case CapiParamTypes.CapiParamUint64:
                    ParamType = CapiETLParamTypes.ETLInt64;
                    break;
                case CapiParamTypes.CapiParamDouble:
                    ParamType = CapiETLParamTypes.ETLDouble;
                    break;
                case CapiParamTypes.CapiParamValueString:
                    ParamType = CapiETLParamTypes.ETLString;
                    break;
                default: // catchall, this should not happen
                    ParamType = CapiETLParamTypes.InvalidVal;
                    break;
            }
        }
    }

    /// <summary>
    /// Type codes as carried in byte 55 of each parameter block; the members after InvalidVal
    /// number from 0 to 6.
    /// </summary>
    public enum CapiParamTypes: short
    {
        InvalidVal = -1,
        // Int parameter: 32 bits
        CapiParamInt32,
        // Int parameter: 64 bits
        CapiParamInt64,
        // Uint parameter: 32 bits
        CapiParamUint32,
        // Uint parameter: 64 bits
        CapiParamUint64,
        // Double floating point
        CapiParamDouble,
        // UTF8 encoded param name string
        CapiParamNameString,
        // UTF8 encoded param value string
        CapiParamValueString,
    }
    /// <summary>
    /// Value kind stored on CapiPropsRow, narrowed from CapiParamTypes by the row constructor.
    /// </summary>
    public enum CapiETLParamTypes : short
    {
        ETLInt64 = 0,
        ETLDouble = 1,
        ETLString = 2,
        InvalidVal = -1,
    }
    /// <summary>
    /// Number of calls to one API inside one window that starts at Ts and lasts AggrDurMins
    /// minutes. The final, clipped window can be shorter.
    /// </summary>
    public class CapiAggrApiRow
    {
        public DateTime Ts;
        public string ApiName;
        public int ApiFrequency;
        public double AggrDurMins;

        public CapiAggrApiRow(string apiName, int apifrequency, DateTime ts, double aggrDurMins) 
        {
            Ts = ts;
            ApiName = apiName;
            ApiFrequency = apifrequency;
            AggrDurMins = aggrDurMins;
        }
    }
    public class CAPIEvents
    {
        /// <summary>
        /// Serves as the default output prefix handed to GetV8RowHeader and as the file name prefix
        /// of the results.
        /// </summary>
        public const string CapiEventsFilePrefix = "V8_1_DISPLAY_CTRL_API";
        /// <summary>
        /// Every row produced by ParseCAPIEvent; a call with parameters contributes one row per
        /// recorded parameter.
        /// </summary>
        List<CapiPropsRow> _capiPropsList = new List<CapiPropsRow>();
        /// <summary>
        /// One row per API call, built from _capiPropsList inside Analyze.
        /// </summary>
        List<CapiPropsRow> _capiApiList = new List<CapiPropsRow>();
        List<CapiAggrApiRow> _capiAggrApiList = new List<CapiAggrApiRow>();

        /// <summary>
        /// Static, so numbering continues across CAPIEvents instances in the process. Each event
        /// that passes the header checks takes the next number, starting from 0.
        /// </summary>
        static int _currentApiInstance = -1;
        /// <summary>
        /// Returned when byte 0 is not EventVersion1; Analyze counts these as corrupt events.
        /// </summary>
        const short _retValIncorrectVersion = -1;
        /// <summary>
        /// Returned for size, name, count, type or parse failures; Analyze counts these as invalid
        /// events.
        /// </summary>
        const short _retValInvalidEvent = -2;
        internal CapiConfig capiConfig = new CapiConfig();
        /// <summary>
        /// Defaults applied before the policy is read: 60 minutes and 4194304 bytes (4 MiB). Policy
        /// values can only raise them.
        /// </summary>
        private int DefaultApiAggrDurationMins = 60;
        private int DefaultMaxEtlFileSizeInBytes = 4194304;
        /// <summary>
        /// Parse the CAPI binary blob from the kernel ETW provider
        /// </summary>
        /// <param name="bytearray">Buffer containing the CAPI event read from CAPI ETL file</param>
        /// <param name="Ts">Timestamp of the event</param>
        /// <returns>0 on success, negative value on error</returns>
        public short ParseCAPIEvent(byte[] bytearray, DateTime Ts)
        {
            // variables are reinitialized with every call
            byte[] apiname = new byte[(int)Constants.ApiNameSize];
            // These buffers are reused for every parameter block and overwritten each time.
            byte[] paramname = new byte[(int)(Constants.ParamNameSize)];
            byte[] parambytes = new byte[(int)(Constants.ParamValueSize)];
            string ApiName = "";
            string ParamName = "";
            string ParamValue = "";
            byte version = 0;
            byte paramcount = 0;
            Int16 paramtype = 0;
            Int64 retval = 0;
            Int16 ret = 0;
            // A name-string block sets this flag, so the next block is read whole as the value
            // string for that name.
            bool includeEventName = false;
            try
            {
                // The blob must hold the whole fixed header and fit within 576 bytes.
                if (bytearray == null || bytearray.Length < (int)Constants.FixedEventPayloadSize)
                {
                    return _retValInvalidEvent;
                }
                if (bytearray.Length > (int)Constants.MaxBlobSize)
                {
                    return _retValInvalidEvent;
                }
                version = bytearray[0];
                if (version != (byte)Constants.EventVersion1)
                {
                    return _retValIncorrectVersion;
                }
                Array.Copy (bytearray, (int)Constants.ApiNameOffset, apiname, 0, (int)Constants.ApiNameSize);
                // Trailing NULs that pad the 58-byte field are removed. An empty or blank name
                // rejects the event before an instance number is taken.
                ApiName = Encoding.UTF8.GetString(apiname).TrimEnd('\0');
                if (String.IsNullOrWhiteSpace(ApiName))
                {
                    return _retValInvalidEvent;
                }
                paramcount = bytearray [(int)Constants.ParamCountOffset];
                // Reads the four bytes at 60-63 and widens them to Int64.
                retval = BitConverter.ToInt32 (bytearray, (int)Constants.RetvalOffset);
                // The instance number is taken before the parameter-count check. An event rejected
                // for having too many parameters still uses up a number but adds no rows.
                _currentApiInstance += 1;
                if (paramcount == 0)
                {
                    // A parameterless call still gets one row, so it is counted in the
                    // aggregation.
                    CapiPropsRow aprop = new CapiPropsRow(_currentApiInstance, ApiName, null, CapiParamTypes.InvalidVal, null, retval, Ts);
                    _capiPropsList.Add(aprop);
                }
                else
                {
                    if (paramcount > (byte)Constants.MaxParams)
                    {
                        return _retValInvalidEvent;
                    }
                    for (int i = 0; i < paramcount; i++)
                    {
                        // Block i starts at 64 + 64*i. For i = 1 that is 128, so the type sits at
                        // 183 and the value at 184-191. A count that runs past the end of the blob
                        // makes Array.Copy throw, and the catch turns that into the invalid-event
                        // code; rows already added for earlier blocks stay.
                        int offset = (int)Constants.FixedEventPayloadSize + i * (int)Constants.VarEventPayloadSize;
                        Array.Copy (bytearray, offset, paramname, 0, (int)Constants.ParamNameSize);
                        if (includeEventName)
                        {
                            // The whole 55-byte block is read as text. The row uses the name kept
                            // from the previous block, with the ValueString type.
                            ParamValue = Encoding.UTF8.GetString(paramname);
                            ParamValue = ParamValue.TrimEnd('\0');
                            paramtype = (Int16)CapiParamTypes.CapiParamValueString;
                            includeEventName = false;
                        }
                        else
                        {
                            ParamName = Encoding.UTF8.GetString(paramname);
                            // A bad block sets the error code, but the loop goes on to the next
                            // block, so an event can return -2 and still have added rows.
                            if (String.IsNullOrWhiteSpace(ParamName))
                            {
                                ret = _retValInvalidEvent;
                                continue;
                            }
                            ParamName = ParamName.TrimEnd('\0');
                            // The byte read is 0-255, so only values above 6 fail the range check
                            // below.
                            paramtype = bytearray[(int)Constants.ParamTypeOffset + offset];
                            if(paramtype <= (Int16)CapiParamTypes.InvalidVal || 
                                paramtype > (Int16)CapiParamTypes.CapiParamValueString)
                            {
                                ret = _retValInvalidEvent;
                                continue;
                            }
                            Array.Copy(bytearray, offset + (int)Constants.ParamValueOffset, parambytes, 0, 
                                (int)Constants.ParamValueSize);
                            switch (paramtype)
                            {
                                // This block adds no row; the following block supplies the value.
                                case (int)CapiParamTypes.CapiParamNameString:
                                    includeEventName = true;
                                    break;
                                case (int)CapiParamTypes.CapiParamDouble:
                                    ParamValue = BitConverter.ToDouble(parambytes, 0).ToString();
                                    break;
                                case (int)CapiParamTypes.CapiParamInt32:
                                    ParamValue = BitConverter.ToInt32(parambytes, 0).ToString();
                                    break;
                                case (int)CapiParamTypes.CapiParamUint32:
                                    ParamValue = BitConverter.ToUInt32(parambytes, 0).ToString();
                                    break;
                                case (int)CapiParamTypes.CapiParamInt64:
                                    ParamValue = BitConverter.ToInt64(parambytes, 0).ToString();
                                    break;
                                case (int)CapiParamTypes.CapiParamUint64:
                                    ParamValue = BitConverter.ToUInt64(parambytes, 0).ToString();
                                    break;
                                default:
                                    ret = _retValInvalidEvent;
                                    continue;
                            }
                        }
                        // No row is written while a name-string block waits for its value. If the
                        // last block is a name string, no row is written for it at all.
                        if (!includeEventName)
                        {
                            CapiPropsRow aprop = new CapiPropsRow(_currentApiInstance, ApiName, ParamName, (CapiParamTypes)paramtype, ParamValue, retval, Ts);
                            _capiPropsList.Add(aprop);
                        }
                    }
                }
            }
            catch (Exception)
            {
                ret = _retValInvalidEvent;
            }
            // Returns 0 when every block decoded, otherwise the last error code that was set.
            return ret;
        }
        /// <summary>
        /// Defaults are written first, so a missing policy or a read that throws still leaves valid
        /// values. Example: a policy window of 30 minutes is ignored and 60 kept, 120 is accepted,
        /// and 2000 exceeds 1440 and is ignored.
        /// </summary>
        public void GetConfigValues(AnalyzerTaskExecutionOptions options)
        {
            capiConfig.ApiAggrDurationMins = DefaultApiAggrDurationMins;
            capiConfig.MaxEtlFileSizeInBytes = DefaultMaxEtlFileSizeInBytes;
            
            if (PolicyManager.Instance == null || PolicyManager.Instance.Policy == null ||
                PolicyManager.Instance.Policy.CapiConfig == null)
            {
                options.Logger.Log(SvcLogger.LogLevel.Info, "CAPI Config not found in policy. Use default values.");
                return;
            }
            try
            {
                int nApiAggrMin = PolicyManager.Instance.Policy.CapiConfig.ApiAggrDurationMins;
                if (nApiAggrMin > DefaultApiAggrDurationMins && nApiAggrMin <= (int)Constants.MaxAnalyzePeriodMins)
                {
                    capiConfig.ApiAggrDurationMins = nApiAggrMin;
                    options.Logger.Log(SvcLogger.LogLevel.Info, String.Format("CAPI policy api_aggregation_duration_min config set: {0}",
                       capiConfig.ApiAggrDurationMins));
                }
            }
            catch (Exception)
            {
                options.Logger.Log(SvcLogger.LogLevel.Warning, "CapiEtlAnalyzerTask: Exception while reading api_aggregation_duration_min from policy");
            }
            try
            {
                int nMaxEtlFileSizeInBytest = PolicyManager.Instance.Policy.CapiConfig.MaxEtlFileSizeInBytes;
                // Sizes below 4194304 are ignored, so the threshold can only grow.
                if (nMaxEtlFileSizeInBytest >= DefaultMaxEtlFileSizeInBytes)
                {
                    capiConfig.MaxEtlFileSizeInBytes = nMaxEtlFileSizeInBytest;
                    options.Logger.Log(SvcLogger.LogLevel.Info, String.Format("CAPI policy max_etl_filesize_bytes config set: {0}",
                       capiConfig.MaxEtlFileSizeInBytes));
                }
            }
            catch (Exception)
            {
                options.Logger.Log(SvcLogger.LogLevel.Warning, "CapiEtlAnalyzerTask: Exception while reading max_etl_filesize_bytes from policy");
            }
        }
        /// <summary>
        /// The order of steps matters. The database supplies the output prefix and the UTC start
        /// and end of the data window. GetConfigValues must run before the window length and size
        /// threshold are used. Every ETL file is parsed before aggregation starts, because the
        /// windows span all files. Any exception is logged, and the database engine is disposed in
        /// finally.
        /// </summary>
        public void Analyze(AnalyzerTaskExecutionOptions options, CapiEtlAnalyzerTask task)
        {
            DBQueryEngine results = new DBQueryEngine();
            ETWHelper etwHelper = new ETWHelper(options.Logger);
            try
            {
                string systemPrefix = CapiEventsFilePrefix;
                results.InitDBConnection(options.IdcDatabaseFilename, options.Logger);
                // A null prefix after this call is treated as an empty database and ends the run
                // with no output.
                results.GetV8RowHeader(options.SystemGuid, ref systemPrefix); // to format the results file name
                if (systemPrefix == null)
                {
                    task.LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ATL_ERROR_DEPEND_FAILURE, "CapiEtlAnalyzer: Empty db", CapiEtlAnalyzerTask.ID);
                    return;
                }
                DateTime etlEndTs;
                DateTime etlStartTs;
                // The out arguments come back end first, then start.
                bool status = results.GetdbOpenCloseTimeUTC(out etlEndTs, out etlStartTs); // end/start utc timestamps of etl events
                if (!status)
                {
                    task.LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ATL_ERROR_DEPEND_FAILURE, "CAPI: Failed to retrieve db open/close time", CapiEtlAnalyzerTask.ID);
                    return;
                }
                // Both window bounds are converted to local time before they are compared with
                // event timestamps.
                DateTime dataEndTs = etlEndTs.ToLocalTime();
                DateTime tsAnalysisStarted = etlStartTs.ToLocalTime();

                GetConfigValues(options);
                // Query event logs
                int[] eventids = { 1 };
                Guid providerGuid = new Guid("FD841C8C-1FCA-4E79-AB50-2E06220F11D2");
                string query = null;
                status = etwHelper.CreateEventQuery(providerGuid, eventids, null, null, out query);
                if (!status)
                {
                    task.LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ATL_ERROR_DEPEND_FAILURE, "CAPI: Failed to create xml event query", CapiEtlAnalyzerTask.ID);
                    return;
                }
                int foundOversizedEvents = 0;
                int foundInvalidEvents = 0;
                int foundcorruptEvents = 0;
                Int16 eventLossStatus = 0;
                double aggrDurInMins = capiConfig.ApiAggrDurationMins;
                DateTime startTs = tsAnalysisStarted;
                // The first window spans aggrDurInMins minutes from the start of the data.
                DateTime endTs = startTs.AddMinutes(aggrDurInMins);

                string etlFilename = "";
                DirectoryInfo ctDir = new DirectoryInfo(options.CollectorDataLocation);
                foreach (FileInfo file in ctDir.GetFiles("CAPISession*.etl"))
                {
                    etlFilename = file.FullName;
                    if (!System.IO.File.Exists(etlFilename))
                    {
                        task.LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ATL_ERROR_DEPEND_FAILURE, "CapiEtlAnalyzer: etl file not found", CapiEtlAnalyzerTask.ID);
                        continue;
                    }
                    // Files held open by another process are skipped with a warning and contribute
                    // nothing.
                    if (CommonHelper.IsFileInUse(etlFilename))
                    {
                        task.LogAtlMessage(SvcLogger.LogLevel.Warning, SvcLogger.AtlErrorCodes.ATL_ERROR_DEPEND_FAILURE, "CapiEtlAnalyzer: etl file currently in use.", etlFilename.ToString());
                        continue;
                    }
                    long fileLen = new System.IO.FileInfo(etlFilename).Length;
                    // A file at or above the threshold is still parsed; it only sets the oversize
                    // flag in the loss status.
                    if (fileLen >= capiConfig.MaxEtlFileSizeInBytes)
                    {
                        foundOversizedEvents = 1;
                    }
                    EventLogQuery queryObj = new EventLogQuery(etlFilename, PathType.FilePath, query);
                    using (EventLogReader reader = new EventLogReader(queryObj))
                    {
                        bool readEventName = false;
                        Int16 ret = 0;
                        //Read the event from the event log using EventLogReader
                        string[] elementPath = new string[1];
                        EventLogRecord logRecord = (EventLogRecord)reader.ReadEvent();
                        if (logRecord != null)
                        {
                            // The first record decides how the payload is read for the whole file.
                            // If it has an EventPayload element, that path is used for every
                            // record. Otherwise the Prop_CAPI_Binary data field is read.
                            elementPath[0] = etwHelper.GetXMLElementFullPath(logRecord, "EventPayload");
                            IEnumerable<string> retevent;
                            if (elementPath[0] != null)
                            {
                                retevent = elementPath;
                            }
                            else
                            {
                                readEventName = true;
                                string[] nonxmlelelement = { @"Event/EventData/Data[@Name='Prop_CAPI_Binary']" };
                                retevent = nonxmlelelement;
                            }
                            EventLogPropertySelector propertyContext = new EventLogPropertySelector(retevent);
                            while (logRecord != null)
                            {
                                if (logRecord.ProviderId == providerGuid && logRecord.Id == eventids[0])
                                {
                                    var properties = logRecord.GetPropertyValues(propertyContext);
                                    byte[] bytes = (byte[])(properties[0]);
                                    byte[] ret1;
                                    if (!readEventName)
                                    {
                                        // Only the EventPayload path drops the first two bytes
                                        // before parsing; the Prop_CAPI_Binary path passes the
                                        // bytes unchanged.
                                        ret1 = (byte[])(bytes.Skip(2).ToArray());
                                    }
                                    else
                                    {
                                        ret1 = (byte[])(bytes.ToArray());
                                    }
                                    // Records without a creation time are neither parsed nor
                                    // counted in any error tally.
                                    DateTime? etlEventTs = logRecord.TimeCreated;
                                    if (etlEventTs != null)
                                    {
                                        DateTime eventTs = (DateTime)etlEventTs;
                                        ret = ParseCAPIEvent(ret1, eventTs);
                                        if (ret == _retValInvalidEvent)
                                        {
                                            foundInvalidEvents++;
                                        }
                                        else if (ret == _retValIncorrectVersion)
                                        {
                                            foundcorruptEvents++;
                                        }
                                    }
                                }
                                // Each record is disposed before the next is read. ReadEvent
                                // returns null at the end of the file, which ends the loop.
                                logRecord.Dispose();
                                logRecord = (EventLogRecord)reader.ReadEvent();
                            }
                        }
                    }
                }

                // The oversize flag is assigned first, and the later flags are ORed in, so several
                // flags can combine.
                if (foundOversizedEvents > 0)
                {
                    eventLossStatus = (int)LogQueryResultsConfig.QueryResultStatus.OversizeEvents;
                }
                if (foundInvalidEvents > 0)
                {
                    eventLossStatus |= (int)LogQueryResultsConfig.QueryResultStatus.MaybePartial;
                }
                if (foundcorruptEvents > 0)
                {
                    eventLossStatus |= (int)LogQueryResultsConfig.QueryResultStatus.CorruptItems;
                }

                //Reading the _capiPropsList would give the necessary dataset
                _capiApiList = _capiPropsList.GroupBy(s => s.ApiInstanceId)
                                            .Select(group => group.First())
                                            .ToList();
                //Event log data has sub millisecond ts
                while (startTs < dataEndTs && aggrDurInMins > 0)
                {
                    // Counts the calls for each API name inside the current window.
                    var aggertaedApiData = _capiApiList
                                            .Where(r => r.Ts >= startTs && r.Ts < endTs)
                                            .GroupBy(r => r.ApiName)
                                            .Select(grouped => new { apiname = grouped.Key, count = grouped.Count() });

                    foreach (var ret in aggertaedApiData)
                    {
                        CapiAggrApiRow aprop = new CapiAggrApiRow(ret.apiname, ret.count, startTs, aggrDurInMins);
                        _capiAggrApiList.Add(aprop);                            
                    }
                    startTs = endTs;
                    endTs = startTs.AddMinutes(aggrDurInMins);
                    if (endTs > dataEndTs)
                    {
                        endTs = dataEndTs;
                        aggrDurInMins = (endTs.Subtract(startTs)).TotalMinutes;
                    }
                }
                // The Ts column holds formatted text, not a DateTime.
                DataTable results1 = new DataTable();
                results1.Columns.Add("Ts", typeof(String));
                results1.Columns.Add("SampleDuration ", typeof(int));
                results1.Columns.Add("ApiName", typeof(string));
                results1.Columns.Add("ApiFrequency ", typeof(int));
                results1.Columns.Add("EventLoss ", typeof(short));
                                   
                //Generate and save results
                foreach (CapiAggrApiRow aggrApiRow in _capiAggrApiList)
                {
                    DataRow etlrow = results1.NewRow();
                    // The local window start is converted back to UTC for output.
                    etlrow[0] = aggrApiRow.Ts.ToUniversalTime().ToString(CapiEtlAnalyzerTask.DATETIME_FORMAT_ATL);
                    etlrow[1] = aggrApiRow.AggrDurMins;
                    etlrow[2] = aggrApiRow.ApiName;
                    etlrow[3] = aggrApiRow.ApiFrequency;
                    // Every row carries the same loss status, because it covers all files.
                    etlrow[4] = eventLossStatus;
                    results1.Rows.Add(etlrow);
                    // Output stops at 36000 rows, and any remaining aggregates are dropped.
                    if (results1.Rows.Count >= (int)Constants.MaxRows)
                        break;
                }
                // No output file is written when nothing was aggregated.
                if(results1.Rows.Count == 0)
                {
                    task.LogAtlMessage(SvcLogger.LogLevel.Info, SvcLogger.AtlErrorCodes.ATL_ERROR_NONE, "CAPI: No events", CapiEtlAnalyzerTask.ID);
                    return;
                }
                LogQueryResultsConfig etlconfig1 = new LogQueryResultsConfig();
                etlconfig1.Prefix = systemPrefix;
                etlconfig1.DirectoryPath = options.CollectorDataLocation;
                etlconfig1.FilenamePrefix = CapiEventsFilePrefix;
                // Writes the table into the collector data directory, using the prefix from
                // GetV8RowHeader and the fixed file name prefix.
                results.logDataTableResults(etlconfig1, results1);
            }
            catch (Exception ex)
            {
                task.LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ATL_ERROR_DATA_INVALID, 
                    "Exception while running CapiEtlAnalyzerTask: " + ex.Message, CapiEtlAnalyzerTask.ID);
            }
            finally
            {
                // Disposal runs on the early returns too.
                if(results != null)
                {
                    results.Dispose();
                }
            }
        }
    }
}
