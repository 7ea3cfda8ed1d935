/*
 * Mouse cursor states from the collector database, each with the foreground-window change that
 * came next in its session (the boundness task measures how long a busy cursor lasted until the
 * next application came up). Inputs: CollectorInputs.MouseCursorState and the foreground inputs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Intel.SUR.Common
{
    /// <summary>The cursor states the collector records (the names are the counter's values).</summary>
    public enum IconStates
    {
        Unknown,
        Normal,
        Busy,
        Loading
    }

    /// <summary>The columns of GetMouseIconStates: name (Key) and type.</summary>
    public static class IconStateCols
    {
        public static readonly KeyValuePair<string, Type> MeasurementTime = new KeyValuePair<string, Type>("measurement_time", typeof(string));
        public static readonly KeyValuePair<string, Type> IconState = new KeyValuePair<string, Type>("icon_state", typeof(string));
        public static readonly KeyValuePair<string, Type> NextForegroundAppTs = new KeyValuePair<string, Type>("next_fgnd_ts", typeof(string));
        public static readonly KeyValuePair<string, Type> NextForegroundAppName = new KeyValuePair<string, Type>("next_fgnd_app", typeof(string));
        public static readonly KeyValuePair<string, Type> NextForegroundPid = new KeyValuePair<string, Type>("next_fgnd_pid", typeof(string));
    }

    public static class IconState
    {
        /// <summary>
        /// One row per cursor-state sample with the next foreground-window change of its session (time, application,
        /// pid; empty when there is none). Unless idleAwareness is NoIdleAwareness, samples taken while the user was
        /// idle are left out. Null when there is no cursor data or on a database error.
        /// </summary>
        public static DataTable GetMouseIconStates(string idcDatabase, SvcLogger logger, AnalyzerHelper.IdleAwarestate idleAwareness)
        {
            List<CounterSample> cursor = CollectorInputs.ReadCounters(idcDatabase, logger, DateTime.MinValue, CollectorInputs.MouseCursorState);
            List<AnalyzerHelper.ForegroundSample> foreground = AnalyzerHelper.GetForegroundSamples(DateTime.MinValue, idcDatabase, logger);
            if (cursor == null || foreground == null || cursor.Count == 0)
            {
                return null;
            }
            DataTable idle = AnalyzerHelper.Instance.GetIdleIntervals(DateTime.MinValue, idcDatabase, logger, idleAwareness, 0.0);
            var idleIntervals = idle == null ? new List<Tuple<DateTime, DateTime>>() : idle.AsEnumerable()
                .Select(r => Tuple.Create(AnalyzerHelper.ParseTime(r["start_time"]), AnalyzerHelper.ParseTime(r["end_time"]))).ToList();

            var table = new DataTable("iconstates");
            foreach (var column in new[] { IconStateCols.MeasurementTime, IconStateCols.IconState, IconStateCols.NextForegroundAppTs,
                                           IconStateCols.NextForegroundAppName, IconStateCols.NextForegroundPid })
            {
                table.Columns.Add(column.Key, column.Value);
            }

            foreach (CounterSample sample in cursor)
            {
                if (idleIntervals.Any(i => sample.Time >= i.Item1 && sample.Time < i.Item2))
                {
                    continue;
                }
                IconStates state;
                if (!Enum.TryParse(Convert.ToString(sample.Value), true, out state) || !Enum.IsDefined(typeof(IconStates), state))
                {
                    state = IconStates.Unknown;
                }
                AnalyzerHelper.ForegroundSample next = foreground.FirstOrDefault(f => f.SessionId == sample.SessionId && f.Time > sample.Time);
                table.Rows.Add(CommonHelper.ToDCAReportStringMs(sample.Time),
                               state.ToString(),
                               next == null ? string.Empty : CommonHelper.ToDCAReportStringMs(next.Time),
                               next == null ? string.Empty : next.Text(CollectorInputs.ForegroundExecName),
                               next == null ? string.Empty : next.Text(CollectorInputs.ForegroundPid));
            }
            return table;
        }
    }
}
