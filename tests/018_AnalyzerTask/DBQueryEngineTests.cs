/*
 * Tests DBQueryEngine on SQLite files made in a temporary folder. The engine builds the five-field
 * row header from the session table, with a chosen separator, and returns UTC open and close
 * times. LogQueryResults writes query rows as prefixed separator-joined lines in the invariant
 * culture. Bad SQL throws from RunQuery but gives null from RetrieveTableData, with the error
 * logged. InitDBConnection must come before any query. The engine is disposed at the end of each
 * test.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AnalyzerTestSupport;
using Intel.SUR.Common;
using Xunit;

namespace AnalyzerTask.Tests
{
    public class DBQueryEngineTests
    {
        private static readonly DateTime Open1 = new DateTime(2024, 3, 4, 8, 0, 0);

        [Fact]
        public void RowHeader_IsGuidAndAnalysisIntervalOverSessions()
        {
            using (var folder = new TempFolder())
            {
                string db = folder.File("idc.db");
                using (var builder = new CollectorDbBuilder(db))
                {
                    // Sessions are added out of order. Session 2 is UTC 11:00–12:00 with a +1 h
                    // offset, so local 12:00–13:00. Session 1 is UTC 08:00–09:00 with +2 h, so
                    // local 10:00–11:00.
                    builder.AddSession(2, Open1.AddHours(3), Open1.AddHours(4), TimeSpan.FromHours(1));
                    builder.AddSession(1, Open1, Open1.AddHours(1), TimeSpan.FromHours(2));
                }
                using (var engine = new DBQueryEngine())
                {
                    Assert.True(engine.InitDBConnection(db, null));

                    string header;
                    engine.GetV8RowHeader("G", out header);
                    // Earliest UTC open 08:00, latest UTC close 12:00, earliest local open 10:00,
                    // latest local close 13:00. C# \x reads up to four hex digits, so the
                    // separator is written with all four.
                    Assert.Equal("G\x0001" + "2024-03-04 08:00:00\x0001" + "2024-03-04 12:00:00\x0001" + "2024-03-04 10:00:00\x0001" + "2024-03-04 13:00:00", header);

                    string commaHeader = "replaced";
                    // The overload with a ref string and a separator replaces the old value rather
                    // than appending to it.
                    engine.GetV8RowHeader("G", ref commaHeader, ',');
                    Assert.Equal("G,2024-03-04 08:00:00,2024-03-04 12:00:00,2024-03-04 10:00:00,2024-03-04 13:00:00", commaHeader);

                    DateTime first, second;
                    // The first out value is the latest UTC close (12:00) and the second is the
                    // earliest UTC open (08:00), both of kind Utc.
                    Assert.True(engine.GetdbOpenCloseTimeUTC(out first, out second));
                    Assert.Equal(new DateTime(2024, 3, 4, 12, 0, 0, DateTimeKind.Utc), first);
                    Assert.Equal(new DateTime(2024, 3, 4, 8, 0, 0, DateTimeKind.Utc), second);
                    Assert.Equal(DateTimeKind.Utc, first.Kind);
                }
            }
        }

        [Fact]
        public void RowHeader_IsNullWithoutSession()
        {
            using (var folder = new TempFolder())
            {
                string db = folder.File("idc.db");
                // Disposing a fresh builder leaves a database file with no session rows.
                new CollectorDbBuilder(db).Dispose();
                using (var engine = new DBQueryEngine())
                {
                    engine.InitDBConnection(db, null);
                    string header = "prefix";
                    // Without a session the call returns false and overwrites the ref argument
                    // with null.
                    Assert.False(engine.GetV8RowHeader("G", ref header));
                    Assert.Null(header);
                    DateTime first, second;
                    Assert.False(engine.GetdbOpenCloseTimeUTC(out first, out second));
                }
            }
        }

        [Fact]
        public void LogQueryResults_WritesPrefixAndValuesPerLineInInvariantCulture()
        {
            CultureInfo previous = Thread.CurrentThread.CurrentCulture;
            // In de-DE the decimal separator is a comma, so the "2.5" and "0.25" expected below
            // prove the output uses the invariant culture. The finally block restores the thread's
            // culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var folder = new TempFolder())
                using (var engine = new DBQueryEngine())
                {
                    engine.InitDBConnection(folder.File("work.atldb"), null);
                    engine.RunQuery("create table t (name text, n int, x float)");
                    // Values are bound as named parameters, so the quote in "it's" is stored as
                    // plain text.
                    engine.RunQuery("insert into t values (@name, @n, @x)", new List<Tuple<string, object>>
                    {
                        Tuple.Create<string, object>("@name", "it's"),
                        Tuple.Create<string, object>("@n", 7),
                        Tuple.Create<string, object>("@x", 2.5)
                    });
                    engine.RunQuery("insert into t values ('b', null, 0.25)");

                    var config = new LogQueryResultsConfig
                    {
                        Prefix = "P1\x0001P2",
                        DirectoryPath = Path.Combine(folder.Path, "out"),
                        FilenamePrefix = "V8TEST",
                        Query = "select name, n, x from t order by name"
                    };
                    Assert.True(engine.LogQueryResults(config));

                    string file = Directory.GetFiles(config.DirectoryPath).Single();
                    // The file name is the prefix, an underscore, fourteen digits and ".V8".
                    Assert.Matches(@"^V8TEST_\d{14}\.V8$", Path.GetFileName(file));
                    // Rows come in name order, "b" before "it's". The prefix is followed by the
                    // separator. The null n gives an empty field between two separators.
                    Assert.Equal(new[] { "P1\x0001P2\x0001" + "b\x0001\x0001" + "0.25", "P1\x0001P2\x0001it's\x0001" + "7\x0001" + "2.5" },
                        File.ReadAllLines(file));
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }

        [Fact]
        public void BadSql_ThrowsInRunQueryAndGivesNullInRetrieveTableData()
        {
            using (var folder = new TempFolder())
            using (var engine = new DBQueryEngine())
            {
                var logger = new SvcLogger(folder.Path, "test", "log.txt");
                engine.InitDBConnection(folder.File("work.atldb"), logger);

                // The same bad query throws SQLiteException from RunQuery. RetrieveTableData
                // returns null instead and writes the error, naming the table, to the logger
                // passed in.
                Assert.Throws<SQLiteException>(() => engine.RunQuery("select * from no_such_table"));
                Assert.Null(engine.RetrieveTableData("select * from no_such_table"));
                Assert.Contains("no_such_table", File.ReadAllText(folder.File("log.txt")));
            }
        }
    }
}
