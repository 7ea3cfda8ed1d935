/*
 * The heartbeat samples that 016 HeartBeatAnalyzerTask counts (one every 5 seconds while the
 * collector's task or service runs).
 */
using System;

namespace AnalyzerTestSupport
{
    public partial class CollectorDbBuilder
    {
        public const string HeartBeatLibrary = "HEART_BEAT";

        public CollectorDbBuilder AddHeartBeat(int sessionId, DateTime localTime, bool service = false)
        {
            return AddUll(sessionId, HeartBeatLibrary, service ? "HEART::BEAT:SERVICE::" : "HEART::BEAT:TASK::", localTime, 1);
        }
    }
}
