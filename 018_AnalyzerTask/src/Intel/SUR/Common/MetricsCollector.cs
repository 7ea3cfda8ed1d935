/*
 * The service's metrics: configuration values and run times, written as log lines of the given
 * logger. It never throws, because it runs in worker threads' finally blocks.
 */
using System;
using System.Globalization;

namespace Intel.SUR.Common
{
    public class MetricsCollector
    {
        /// <summary>
        /// One instance is created with the class and shared by every caller; the class holds no
        /// other state.
        /// </summary>
        private static readonly MetricsCollector _instance = new MetricsCollector();

        /// <summary>
        /// The private constructor leaves Instance as the only way to reach the collector.
        /// </summary>
        private MetricsCollector()
        {
        }

        public static MetricsCollector Instance
        {
            get { return _instance; }
        }

        public void LogConfiguration(string name, string value, string component, string details, SvcLogger logger)
        {
            // Invariant culture keeps the line the same on every machine, for example "[METRICS]
            // configuration component=A name=B value=C details=D".
            Write(logger, string.Format(CultureInfo.InvariantCulture,
                "[METRICS] configuration component={0} name={1} value={2} details={3}", component, name, value, details));
        }

        public void LogExecutionTime(string id, string operation, string metricName, long elapsedMilliseconds, bool failed, string version, SvcLogger logger)
        {
            // Under invariant culture the elapsed time prints as plain digits and the flag as True
            // or False, for example "ms=1500 failed=False".
            Write(logger, string.Format(CultureInfo.InvariantCulture,
                "[METRICS] execution id={0} operation={1} metric={2} ms={3} failed={4} version={5}", id, operation, metricName, elapsedMilliseconds, failed, version));
        }

        /// <summary>
        /// A null logger writes nothing, and any exception from Log is caught here and dropped.
        /// </summary>
        private static void Write(SvcLogger logger, string line)
        {
            try
            {
                logger?.Log(SvcLogger.LogLevel.Information, line);
            }
            catch (Exception)
            {
            }
        }
    }
}
