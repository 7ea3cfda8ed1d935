/*
 * Decides on each task run whether to collect hardware and driver information, then runs that
 * collection synchronously. Execute checks its options and asks PerformScanDeviceInformation for a
 * decision. That method keeps a static countdown that is refilled from policy, and it declines to
 * scan while a snapshot XML exists in the per-user local application data folder. When a scan is
 * due, ScanDeviceInfomation blocks on an asynchronous controller call, logs any failure and
 * rethrows it to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Intel.SUR.Common;

using AnalyzerTask;
using DSAServiceCore.Controllers;

namespace DriverDetection
{
    public class DriverDetectionTask : AnalyzerTaskBase
    {
        public const String ID = "DriverDetectionTask";
        public const String VersionPrefix = "SURV8_";

        // Default driver detection scanning interval in task runs
        private const int DefaultDriverDetectionFrequency = 7;
        /// <summary>
        /// The countdown is static, so all instances share it. Starting at 2 means the first call
        /// decrements it to 1 and scans straight away.
        /// </summary>
        private static int driverDetectionCounter = 2;
        private const string IDSASnapshotXmlFile = "dsa-snapshot.xml";

        public DriverDetectionTask(List<String> dependencies, string paramString = null) : base(ID, dependencies, paramString) { }

        private bool PerformScanDeviceInformation(AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {
            // The decrement runs before the snapshot check, so the countdown keeps advancing on
            // runs where the existing snapshot causes a skip.
            driverDetectionCounter--;

            // Load driver detection frequency from policy
            if (0 >= driverDetectionCounter)
            {
                try
                {
                    int policyDriverDetectionFrequency = PolicyManager.Instance.Policy.DriverDetectionFrequency;
                    // A non-positive policy value falls back to the default. With frequency 7, the
                    // run that reaches 0 refills the counter to 7, and six runs later it reaches 1
                    // and scans, giving one scan every 7 runs. A frequency of 1 scans on every
                    // run.
                    driverDetectionCounter = (0 < policyDriverDetectionFrequency) ? policyDriverDetectionFrequency : DefaultDriverDetectionFrequency;
                }
                catch (Exception e)
                {
                    options.Logger.Log(SvcLogger.LogLevel.Warning, "Error while setting driverDetectionCounter from policy.  Setting it to the default value: "
                        + DefaultDriverDetectionFrequency.ToString() + "\nDetails: " + e.ToString());
                    driverDetectionCounter = DefaultDriverDetectionFrequency;
                }
            }

            //If iDSA dsa-snapshot.xml results file already exists then don't do a full scan again.
            if (File.Exists(GetIDSASnapshotFilePath()))
            {
                // Returning here leaves the counter already updated, so a scan that comes due
                // while the file exists is skipped.
                options.Logger.Log(SvcLogger.LogLevel.Info, "dsa-snapshot.xml already exists. Skipping device scan.");
                return false;
            }

            //DriverDetection Count is 1 so do a full device scan
            if (1 == driverDetectionCounter)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs iDSA to detect outdated and missing drivers.
        /// </summary>
        /// <param name="options">The analyzer task execution options.</param>
        public override void Execute(AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {
            if (null == options || null == options.Logger)
            {
                // Validation comes first because every later step logs through options.Logger.
                throw new ArgumentNullException("options", "analyzer task execution options are not set up correctly.");
            }
            options.Logger.Log(SvcLogger.LogLevel.Debug, "Driver detection module started...");
            if(PerformScanDeviceInformation(options))
            {
                ScanDeviceInfomation(options);
            }            
            else
            {
                options.Logger.Log(SvcLogger.LogLevel.Info, "Skipping device scan this time. DriverDectionCount: "
                    + driverDetectionCounter.ToString());
            }

            options.Logger.Log(SvcLogger.LogLevel.Debug, "Driver detection module completed...");
        }

        private string GetIDSAOuptputFolder()
        {
            // The path is per-user, so the snapshot check looks only at the current account's
            // profile.
            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                                "Intel\\SUR\\IDSA");
        }

        private string GetIDSASnapshotFilePath()
        {
            return Path.Combine(GetIDSAOuptputFolder(), DriverDetectionTask.IDSASnapshotXmlFile);
        }

        protected void ScanDeviceInfomation(AnalyzerTask.AnalyzerTaskExecutionOptions options)
        {
            SvcLogger logger = options.Logger;
            try
            {
                logger.Log(SvcLogger.LogLevel.Debug, "Scan Driver started");

                // Wait blocks the task thread until the scan finishes. A fault surfaces as an
                // AggregateException, which is logged in full below and then rethrown.
                PerformDeviceScanAsync().Wait();

                logger.Log(SvcLogger.LogLevel.Debug, "Scan Driver completed");
            }
            catch (Exception e)
            {
                logger.Log(SvcLogger.LogLevel.Error, "Error while scanning device driver information.  Details: " + e.ToString());
                throw;
            }
        }

        private static async Task PerformDeviceScanAsync()
        {
            DcaIntegrationController controller = new DcaIntegrationController { UseSecureDirectory = true };
            await controller.GetAllHardwareInfo();
        }
    }
}
