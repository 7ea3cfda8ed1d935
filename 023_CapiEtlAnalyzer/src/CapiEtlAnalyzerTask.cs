/*
 * Runs the CAPI ETL analysis as an analyzer task. Each Execute call creates a fresh CAPIEvents and
 * passes it the options and this task, which the analysis uses for logging. Any exception that
 * escapes is logged as an invalid-data error and not rethrown.
 */
using System;
using System.Collections.Generic;
using AnalyzerTask;
using Intel.SUR.Common;
using System.Diagnostics.Eventing.Reader;

namespace CapiEtlAnalyzer
{
    public class CapiEtlAnalyzerTask : AnalyzerTaskBase
    {
        public const string ID = "CapiEtlAnalyzerTask";
        /// <summary>
        /// CAPIEvents formats each result row's UTC timestamp with this pattern.
        /// </summary>
        public const string DATETIME_FORMAT_ATL = "yyyy-MM-dd HH:mm:ss";

        public CapiEtlAnalyzerTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            try
            {
                CAPIEvents capiEvents = new CAPIEvents();
                capiEvents.Analyze(options, this);
            }
            catch (Exception ex)
            {
                LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.ATL_ERROR_DATA_INVALID, "Exception while running CapiEtlAnalyzerTask: " + ex.Message, ID);
            }
        }
    }
}
