/*
 * Checks that AnalyzerTaskBase.Log turns one error call into exactly one log line marked [ERROR].
 * From the [_ETLFORMAT_] marker on, that line splits on the 0x01 character into seven fields:
 * marker, guid, the version string, task name, the error code's enum name, the message with the
 * user profile folder masked, and the output name.
 */
using System;
using System.IO;
using System.Linq;
using AnalyzerTestSupport;
using Intel.SUR.Common;
using Xunit;

namespace AnalyzerTask.Tests
{
    public class StatusRecordTests
    {
        [Fact]
        public void Log_WritesSevenFieldsWithErrorCodeNameAndMaskedProfile()
        {
            using (var folder = new TempFolder())
            {
                var logger = new SvcLogger(folder.Path, "test", "log.txt");
                string profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

                AnalyzerTaskBase.Log(SvcLogger.LogLevel.LOGLEVEL_ERROR, SvcLogger.AtlErrorCodes.DataFileError,
                    "cannot read " + Path.Combine(profile, "data.db"), "1.2.3.4", "SomeTask", "guid-1", logger, "V8OUT");

                string line = File.ReadAllLines(folder.File("log.txt")).Single();
                Assert.Contains("[ERROR]", line);
                // Cutting at the marker drops the text before it, so field 0 is the marker itself.
                string[] fields = line.Substring(line.IndexOf("[_ETLFORMAT_]", StringComparison.Ordinal)).Split('\x0001');
                Assert.Equal(new[] { "[_ETLFORMAT_]", "guid-1", "1.2.3.4", "SomeTask", "DataFileError" }, fields.Take(5));
                Assert.Equal("cannot read " + Path.Combine("%USERPROFILE%", "data.db"), fields[5]);
                Assert.Equal("V8OUT", fields[6]);
                Assert.Equal(7, fields.Length);
            }
        }
    }
}
