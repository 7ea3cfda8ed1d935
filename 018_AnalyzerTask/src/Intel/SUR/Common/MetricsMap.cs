/*
 * Metric samples of the collector database for the dynamic battery task: the metrics a task asks
 * for (MetricsList), read from the ULL counters of their inputs and grouped by measurement time
 * in time order (DIRECT_DB_ACCESS.GetSampleData). Metric -> input is the table Inputs below; the
 * input descriptions themselves are in CollectorInputs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Intel.SUR.Common.MetricsMap
{
    public enum Metrics
    {
        BATTERY_MINUTES_REMAINING,
        BATTERY_PERCENT_REMAINING,
        IS_OS_WAKEUP,
        IS_OS_GOING_TO_SLEEP,
        POWER_SOURCE
    }

    public class MetricsList : List<Metrics>
    {
        /// <summary>The metric -> collector input table.</summary>
        public static readonly IReadOnlyDictionary<Metrics, CollectorInput> Inputs = new Dictionary<Metrics, CollectorInput>
        {
            { Metrics.BATTERY_MINUTES_REMAINING, CollectorInputs.BatteryRemainingTime },     // seconds; 0xFFFFFFFF unknown
            { Metrics.BATTERY_PERCENT_REMAINING, CollectorInputs.BatteryRemainingCapacity }, // percent
            { Metrics.IS_OS_WAKEUP, CollectorInputs.SystemPowerUp },
            { Metrics.IS_OS_GOING_TO_SLEEP, CollectorInputs.SystemPowerDown },
            { Metrics.POWER_SOURCE, CollectorInputs.BatteryPowerSource },                    // 0 DC, 1 AC
        };

        public void Add_DynamicBattery()
        {
            AddRange(new[] { Metrics.BATTERY_MINUTES_REMAINING, Metrics.BATTERY_PERCENT_REMAINING,
                             Metrics.IS_OS_WAKEUP, Metrics.IS_OS_GOING_TO_SLEEP, Metrics.POWER_SOURCE }.Except(this).ToList());
        }
    }

    public class MetricData
    {
        public Metrics id;
        public long ival;
    }

    /// <summary>The metric values measured at one time.</summary>
    public class SampleData
    {
        public DateTime MEASUREMENT_TIMESTAMP;
        public List<MetricData> Metrics = new List<MetricData>();

        public List<MetricData> GetMetricsById(Metrics[] ids)
        {
            return Metrics.Where(m => ids.Contains(m.id)).ToList();
        }
    }

    public class DIRECT_DB_ACCESS
    {
        /// <summary>
        /// The samples of the listed metrics in time order; an empty list when there are none, null on a database error.
        /// </summary>
        public List<SampleData> GetSampleData(string idcDatabase, SvcLogger logger, MetricsList metricsList)
        {
            var byDescription = metricsList.Distinct().ToDictionary(m => MetricsList.Inputs[m].Description, m => m);
            List<CounterSample> rows = CollectorInputs.ReadCounters(idcDatabase, logger, DateTime.MinValue,
                                                                    metricsList.Distinct().Select(m => MetricsList.Inputs[m]).ToArray());
            if (rows == null)
            {
                return null;
            }
            return rows.Where(r => !(r.Value is DBNull)).GroupBy(r => r.Time)
                       .Select(g => new SampleData
                       {
                           MEASUREMENT_TIMESTAMP = g.Key,
                           Metrics = g.Select(r => new MetricData { id = byDescription[r.Description], ival = Convert.ToInt64(r.Value, CultureInfo.InvariantCulture) }).ToList()
                       })
                       .ToList();
        }
    }
}
