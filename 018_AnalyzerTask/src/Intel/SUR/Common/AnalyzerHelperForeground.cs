/*
 * The rest of AnalyzerHelper: foreground-window samples with their durations, the user's idle
 * intervals, and a duration with the idle time taken out. Inputs: CollectorInputs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Intel.SUR.Common
{
    public partial class AnalyzerHelper
    {
        /// <summary>
        /// One shared instance for callers of the instance methods below; these keep no state
        /// between calls, so each result depends only on its arguments and the database.
        /// </summary>
        public static AnalyzerHelper Instance { get; } = new AnalyzerHelper();

        /// <summary>A duration with the idle time taken out, starting at MeasurementTime.</summary>
        public class IdleAdjustedDuration
        {
            /// <summary>
            /// Milliseconds left after the idle time is taken out; never below zero.
            /// </summary>
            public long Duration { get; set; }
            /// <summary>
            /// Formatted with DCAReportTimestampMsFormat, like every time these methods put into
            /// tables.
            /// </summary>
            public string MeasurementTime { get; set; }
        }

        /// <summary>One foreground-window sample: the rows of the foreground inputs at one time.</summary>
        internal class ForegroundSample
        {
            public long SessionId;
            public DateTime Time;
            /// <summary>
            /// Keyed by the input's Description; when one description has several rows at the same
            /// time, the last row read is kept.
            /// </summary>
            public Dictionary<string, object> Values;

            /// <summary>
            /// Gives 0 when the input has no row in this sample or its value is DBNull, so a
            /// missing width or height makes a pixel area of 0.
            /// </summary>
            public long Number(CollectorInput input)
            {
                object value;
                return Values.TryGetValue(input.Description, out value) && !(value is DBNull) ? Convert.ToInt64(value, CultureInfo.InvariantCulture) : 0;
            }

            /// <summary>
            /// Gives an empty string, not null, when the input is missing or DBNull.
            /// </summary>
            public string Text(CollectorInput input)
            {
                object value;
                return Values.TryGetValue(input.Description, out value) && !(value is DBNull) ? Convert.ToString(value, CultureInfo.InvariantCulture) : string.Empty;
            }
        }

        /// <summary>
        /// Null when the database read fails; otherwise the rows of all foreground inputs with the
        /// same session and measurement time merge into one sample.
        /// </summary>
        internal static List<ForegroundSample> GetForegroundSamples(DateTime since, string idcDatabase, SvcLogger logger)
        {
            List<CounterSample> rows = CollectorInputs.ReadCounters(idcDatabase, logger, since,
                CollectorInputs.ForegroundExecName, CollectorInputs.ForegroundPid,
                CollectorInputs.ForegroundWindowWidth, CollectorInputs.ForegroundWindowHeight,
                CollectorInputs.ForegroundDesktopSurface, CollectorInputs.ForegroundDisplaySize);
            if (rows == null)
            {
                return null;
            }
            // ReadCounters returns rows in time order and GroupBy keeps the order in which keys
            // first appear, so the samples stay in time order, with sessions possibly interleaved.
            return rows.GroupBy(r => new { r.SessionId, r.Time })
                       .Select(g => new ForegroundSample
                       {
                           SessionId = g.Key.SessionId,
                           Time = g.Key.Time,
                           Values = g.GroupBy(r => r.Description).ToDictionary(d => d.Key, d => d.Last().Value)
                       })
                       .ToList();
        }

        /// <summary>
        /// One row per foreground-window sample since the given time: measurement_time, duration_millisecs (until
        /// the next sample of the session, or the session's end), process_name and the pixel sizes; null on a database error.
        /// </summary>
        public DataTable GetActiveForegroundProcess(DateTime since, string idcDatabase, SvcLogger logger)
        {
            List<ForegroundSample> samples = GetForegroundSamples(since, idcDatabase, logger);
            Dictionary<long, DateTime> sessionEnds = CollectorInputs.ReadSessionEnds(idcDatabase, logger);
            // Both reads must succeed; if either fails, the whole table is null rather than
            // partial.
            if (samples == null || sessionEnds == null)
            {
                return null;
            }

            // The column order must match the value order of table.Rows.Add below.
            var table = new DataTable("foreground");
            table.Columns.Add("measurement_time", typeof(string));
            table.Columns.Add("duration_millisecs", typeof(long));
            table.Columns.Add("process_name", typeof(string));
            table.Columns.Add("DesktopSurfacePixel", typeof(long));
            table.Columns.Add("WindowPixelSize", typeof(long));
            table.Columns.Add("DisplayPixelSize", typeof(long));
            table.Columns.Add("Window_width", typeof(long));
            table.Columns.Add("Window_height", typeof(long));

            for (int i = 0; i < samples.Count; i++)
            {
                ForegroundSample sample = samples[i];
                DateTime end;
                // A sample lasts until the next sample in the list only when that sample is in the
                // same session: samples at 10:00:00 and 10:05:00 of one session give the first a
                // duration of 300000 ms.
                if (i + 1 < samples.Count && samples[i + 1].SessionId == sample.SessionId)
                {
                    end = samples[i + 1].Time;
                }
                else if (!sessionEnds.TryGetValue(sample.SessionId, out end) || end < sample.Time)
                {
                    // Also taken when the recorded end is before the sample, which gives a
                    // duration of 0 rather than a negative one.
                    end = sample.Time; // no known end of the session
                }
                long width = sample.Number(CollectorInputs.ForegroundWindowWidth);
                long height = sample.Number(CollectorInputs.ForegroundWindowHeight);
                // WindowPixelSize is width times height, e.g. 1920 by 1080 gives 2073600.
                table.Rows.Add(CommonHelper.ToDCAReportStringMs(sample.Time),
                               (long)(end - sample.Time).TotalMilliseconds,
                               sample.Text(CollectorInputs.ForegroundExecName),
                               sample.Number(CollectorInputs.ForegroundDesktopSurface),
                               width * height,
                               sample.Number(CollectorInputs.ForegroundDisplaySize),
                               width,
                               height);
            }
            return table;
        }

        /// <summary>
        /// The user's idle periods that end at or after since and last at least minIdleSeconds, in time order:
        /// start_time, end_time, duration_ms. Null when there are none, when idleAwareness is NoIdleAwareness, or on a database error.
        /// </summary>
        public DataTable GetIdleIntervals(DateTime since, string idcDatabase, SvcLogger logger, IdleAwarestate idleAwareness, double minIdleSeconds)
        {
            // Only NoIdleAwareness turns the lookup off; Invalid still reads idle data.
            if (idleAwareness == IdleAwarestate.NoIdleAwareness)
            {
                return null;
            }
            // Each row is written when the user comes back, so the since filter applies to the
            // idle period's end, and a period that began before since is still included.
            List<CounterSample> rows = CollectorInputs.ReadCounters(idcDatabase, logger, since, CollectorInputs.UserIdleTime);
            if (rows == null)
            {
                return null;
            }

            var table = new DataTable("idle");
            table.Columns.Add("start_time", typeof(string));
            table.Columns.Add("end_time", typeof(string));
            table.Columns.Add("duration_ms", typeof(long));
            foreach (CounterSample row in rows.Where(r => !(r.Value is DBNull)))
            {
                long idleMs = Convert.ToInt64(row.Value, CultureInfo.InvariantCulture);
                // The minimum is compared in milliseconds: with minIdleSeconds 30, a value of
                // 29999 is dropped and 30000 is kept.
                if (idleMs <= 0 || idleMs < minIdleSeconds * 1000)
                {
                    continue;
                }
                // The start is worked back from the end: a row at 10:00:30.000 with 30000 ms gives
                // 10:00:00.000 to 10:00:30.000.
                table.Rows.Add(CommonHelper.ToDCAReportStringMs(row.Time.AddMilliseconds(-idleMs)), CommonHelper.ToDCAReportStringMs(row.Time), idleMs);
            }
            // An empty result is null, the same as a disabled lookup, so callers cannot tell the
            // two apart.
            return table.Rows.Count == 0 ? null : table;
        }

        /// <summary>
        /// The part of [start, end] (durationMs long) that is not idle: the duration less the idle time inside
        /// it, starting after an idle period that covers the start.
        /// </summary>
        public IdleAdjustedDuration GetAcdcDataAdjustedForIdleAwareness(long durationMs, DateTime start, DateTime end, DataTable idle, IdleAwarestate idleAwareness)
        {
            DateTime newStart = start;
            long idleMs = 0;
            if (idleAwareness != IdleAwarestate.NoIdleAwareness && idle != null)
            {
                // The idle table must hold times in DCAReportTimestampMsFormat, as
                // GetIdleIntervals writes them; sorting by start lets newStart move forward
                // through back-to-back periods.
                var intervals = idle.AsEnumerable()
                                    .Select(r => new { Start = ParseTime(r["start_time"]), End = ParseTime(r["end_time"]) })
                                    .OrderBy(r => r.Start);
                foreach (var interval in intervals)
                {
                    // Each idle period is clipped to [start, end]: with start 10:00 and end 10:10,
                    // an idle period from 9:58 to 10:02 counts 2 minutes and moves newStart to
                    // 10:02, and a following one from 10:02 to 10:04 moves it to 10:04.
                    DateTime from = interval.Start > start ? interval.Start : start;
                    DateTime to = interval.End < end ? interval.End : end;
                    if (to > from)
                    {
                        idleMs += (long)(to - from).TotalMilliseconds;
                        // An idle period that begins after newStart adds idle time but does not
                        // move the start.
                        if (from <= newStart && to > newStart)
                        {
                            newStart = to;
                        }
                    }
                }
            }
            return new IdleAdjustedDuration
            {
                Duration = Math.Max(0, durationMs - idleMs),
                MeasurementTime = CommonHelper.ToDCAReportStringMs(newStart)
            };
        }

        /// <summary>
        /// Throws FormatException when the value is not exactly in DCAReportTimestampMsFormat.
        /// </summary>
        internal static DateTime ParseTime(object value)
        {
            return DateTime.ParseExact(Convert.ToString(value, CultureInfo.InvariantCulture), CommonHelper.DCAReportTimestampMsFormat, CultureInfo.InvariantCulture);
        }
    }
}
