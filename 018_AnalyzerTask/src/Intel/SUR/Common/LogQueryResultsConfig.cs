/*
 * Where and how DBQueryEngine writes a report: each line starts with Prefix, the file goes to
 * DirectoryPath as <FilenamePrefix>_<yyyyMMddHHmmss>.V8, and Query is the SQL that
 * LogQueryResults runs. QueryResultStatus flags say how complete the reported data is.
 */
using System;

namespace Intel.SUR.Common
{
    public class LogQueryResultsConfig
    {
        [Flags]
        public enum QueryResultStatus
        {
            None = 0,
            OversizeEvents = 1,
            MaybePartial = 2,
            CorruptItems = 4
        }

        public string Prefix { get; set; }
        public string DirectoryPath { get; set; }
        public string FilenamePrefix { get; set; }
        public string Query { get; set; }
    }
}
