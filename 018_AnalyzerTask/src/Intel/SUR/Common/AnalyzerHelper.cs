/*
 * Shared analyzer helpers. This part holds the collector's idle-awareness setting that
 * AnalyzerTaskExecutionOptions carries; the rest of the class is in other files (partial).
 */
namespace Intel.SUR.Common
{
    public partial class AnalyzerHelper
    {
        public enum IdleAwarestate
        {
            Invalid = -1,
            NoIdleAwareness = 0
        }
    }
}
