/*
 * Runs the text extractor task against source files in a temporary folder, with a one-entry
 * policy. It checks partial extraction (filtered, masked lines with a header) and whole-file
 * copying with optional deletion. It also checks that a partial entry without filters is skipped.
 * Run makes a one-session database, puts the entry in the process-wide policy, runs the task into
 * a "data" subfolder and resets the policy afterwards. Sources writes files into one shared "src"
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AnalyzerTestSupport;
using Intel.SUR.Common;
using Xunit;

namespace TextExtractorAnalyzerTask.Tests
{
    public class TextExtractorAnalyzerTaskTests
    {
        private const string Guid = "6f1c2d3e-1111-2222-3333-444455556666";
        /// <summary>
        /// Fields are joined with the \x01 separator: guid, UTC open and close, then local open and
        /// close of the single session Run creates.
        /// </summary>
        private static readonly string Header = string.Join("\x01", Guid, "2024-03-04 08:00:00", "2024-03-04 10:00:00", "2024-03-04 10:00:00", "2024-03-04 12:00:00");

        /// <summary>Runs the task with the one entry as the policy's text-extract configuration; returns the data folder.</summary>
        private static string Run(TempFolder folder, singleFileExtractorConfig entry)
        {
            string db = folder.File("collector.db");
            using (var builder = new CollectorDbBuilder(db))
            {
                builder.AddSession(1, new DateTime(2024, 3, 4, 8, 0, 0), new DateTime(2024, 3, 4, 10, 0, 0));
            }
            string data = Path.Combine(folder.Path, "data");
            // PolicyManager.Instance is process-wide. The finally block sets it back to null even
            // if Execute throws, so no other test sees this configuration.
            PolicyManager.Instance.Policy = new PolicyContent
            {
                TextExtractConfig = new textFileExtractorConfig { fileExtractList = new List<singleFileExtractorConfig> { entry } }
            };
            try
            {
                TaskRunner.Execute(new TextExtractorAnalyzerTask(null), TaskRunner.Options(db, data, Guid));
            }
            finally
            {
                PolicyManager.Instance.Policy = null;
            }
            return data;
        }

        /// <summary>
        /// Each call adds one file to the same "src" folder, so repeated calls build up a set of
        /// sources.
        /// </summary>
        private static string Sources(TempFolder folder, string name, string text)
        {
            string source = Path.Combine(folder.Path, "src");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, name), text);
            return source;
        }

        [Fact]
        public void Partial_WritesTheHeaderAndTheMatchingLinesWithTheBlacklistMasked()
        {
            using (var folder = new TempFolder())
            {
                string source = Sources(folder, "app.log", "INFO start\nERROR cannot open /home/alice/a.txt\nWARN slow\nERROR retry failed\n");

                // A line is kept when it contains any filter string: "ERROR cannot open…" has only
                // "ERROR" and is kept, while INFO and WARN lines are dropped. Each blacklist pair
                // is a regex and its replacement. The lookbehind replaces just the path segment
                // after /home/.
                string data = Run(folder, new singleFileExtractorConfig
                {
                    searchPath = source, fileName = "*.log", outputType = "partial", fileIdentifier = "app_errors",
                    outputFiltering = new[] { "ERROR", "failed" },
                    outputBlacklist = new[] { new[] { "(?<=/home/)[^/]+", "<user>" } }
                });

                // The report name is the upper-cased identifier, an underscore, a suffix and
                // ".V8".
                string report = Assert.Single(Directory.GetFiles(data, "APP_ERRORS_*.V8"));
                Assert.Equal(new[] { Header, "ERROR cannot open /home/<user>/a.txt", "ERROR retry failed" }, File.ReadAllLines(report));
                // Partial output leaves the source file where it was.
                Assert.True(File.Exists(Path.Combine(source, "app.log")));
            }
        }

        [Fact]
        public void Partial_TwoFilesWithOneIdentifier_KeepTheLinesOfBoth()
        {
            using (var folder = new TempFolder())
            {
                Sources(folder, "a.log", "ERROR a1\nINFO a2\n");
                string source = Sources(folder, "b.log", "ERROR b1\n");

                string data = Run(folder, new singleFileExtractorConfig
                {
                    searchPath = source, fileName = "*.log", outputType = "partial", fileIdentifier = "app_errors",
                    outputFiltering = new[] { "ERROR" }
                });

                // Both files share one identifier, so their lines may land in one or several
                // reports. Headers are removed and the rest sorted before comparing.
                string[] lines = Directory.GetFiles(data, "APP_ERRORS_*.V8").SelectMany(File.ReadAllLines).Where(l => l != Header).OrderBy(l => l).ToArray();
                Assert.Equal(new[] { "ERROR a1", "ERROR b1" }, lines);
            }
        }

        [Fact]
        public void WholeFile_CopiesTheFileAndDeletesTheSourceWhenAsked()
        {
            using (var folder = new TempFolder())
            {
                string source = Sources(folder, "notes.txt", "line 1\nline 2\n");

                string data = Run(folder, new singleFileExtractorConfig
                {
                    searchPath = source, fileName = "*.txt", outputType = "whole_file", fileIdentifier = "input", deleteAfterCopy = "true"
                });

                // whole_file copies the file under its own name into the data folder, and
                // deleteAfterCopy "true" then removes the source.
                Assert.Equal("line 1\nline 2\n", File.ReadAllText(Path.Combine(data, "notes.txt")));
                Assert.False(File.Exists(Path.Combine(source, "notes.txt")));
            }
        }

        [Fact]
        public void Partial_WithoutFilters_IsSkippedWithAWarning()
        {
            using (var folder = new TempFolder())
            {
                string source = Sources(folder, "app.log", "ERROR x\n");

                string data = Run(folder, new singleFileExtractorConfig
                {
                    searchPath = source, fileName = "*.log", outputType = "partial", fileIdentifier = "app_errors", deleteAfterCopy = "true"
                });

                // The warning is found by its message and must carry the [WARNING] tag. No report
                // is written, and deleteAfterCopy is not applied to the skipped file.
                Assert.Contains("[WARNING]", TaskRunner.ReadLog(data).Split('\n').Single(l => l.Contains("no output filter strings")));
                Assert.Empty(Directory.GetFiles(data, "*.V8"));
                Assert.True(File.Exists(Path.Combine(source, "app.log")));
            }
        }
    }
}
