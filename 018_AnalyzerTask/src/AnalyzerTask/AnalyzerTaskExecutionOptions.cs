/*
 * Carries the settings and identity values passed to each task's Execute. The executor also stores
 * it on the task as ExecutionOption.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Timers;

using Intel.SUR.Common;

namespace AnalyzerTask
{
    public class AnalyzerTaskExecutionOptions
    {
        /// <summary>
        /// The escaped / and : are written literally, so formatted values keep these separators
        /// whatever the current culture's date and time separators are.
        /// </summary>
        public const string AnalyzerStandardDateTimeFormat = "MM\\/dd\\/yyyy HH\\:mm\\:ss";
        public const string AnalyzerStandardDateFormat    = "MM\\/dd\\/yyyy";
        /// <summary>
        /// Digits only, with no separators, running from year down to second.
        /// </summary>
        public const string AnalyzerFileTimeExtFormat     = "yyyyMMddHHmmss";
        
        /// <summary>
        /// The recorded collector start time Intel(R) SUR ANALYZER will use to align itself to the collector.
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// The last time the file was generated.
        /// </summary>
        public DateTime LastAnalysisTime { get; set; }        

        /// <summary>
        /// The version of the analyzer.
        /// </summary>
        public double Version { get; set; }

        /// <summary>
        /// The logger instance
        /// </summary>
        public SvcLogger Logger { get; set; }

        /// <summary>
        /// Stays Invalid until a caller sets it.
        /// </summary>
        public AnalyzerHelper.IdleAwarestate CollectorIdleAwarenessSetting = AnalyzerHelper.IdleAwarestate.Invalid;
        


        public AnalyzerTaskExecutionOptions()
        {            
        }

        #region Properties
        
        /// <summary>
        /// LogAtlMessage writes this value into every status record.
        /// </summary>
        public string SystemGuid { get; set; }            // A GUID representing this system
        public string SystemStag { get; set; }            // A unique string identifier used for this system
                
        
        public string CollectorServiceName  { get; set; } // colletor service name from registry
        public string CollectorDataLocation { get; set; } // colletor data location
        public string UploadDataLocation    { get; set; } // A location for storing data ready
        public bool   bSequentialExecute    { get; set; } // Sequential or parallel execution

		public string CollectorInstallLocation { get; set; }
        public string SystemModel              { get; set; }
        public string VersionDate              { get; set; }

        public string IdcDatabaseFilename {get;set;}
        public string SurAnalyzerRegistryKey { get; set; } 

        #endregion
    }
}
