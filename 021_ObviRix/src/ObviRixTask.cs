/*
 * The analyzer task of the SOLLETIX events: reads the SOLLETIXSession*.etl files of the data
 * folder and writes the V8_1_SOLLETIX_* reports (SOLLETIXEvents.Analyze does the work).
 */
using System;
using System.Collections.Generic;
using AnalyzerTask;
using Intel.SUR.Common;

namespace ObviRix
{
    public class ObviRixTask : AnalyzerTaskBase
    {
        public const string ID = "ObviRixTask";

        public ObviRixTask(List<string> dependencies, string paramString = null)
            : base(ID, dependencies, paramString)
        {
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            try
            {
                new SOLLETIXEvents().Analyze(options, this);
            }
            catch (Exception ex)
            {
                LogAtlMessage(SvcLogger.LogLevel.Error, SvcLogger.AtlErrorCodes.UnhandledException, "Exception while running ObviRixTask: " + ex.Message, ID);
            }
        }
    }
}
