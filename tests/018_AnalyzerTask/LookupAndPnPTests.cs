/*
 * Checks two small database helpers. BrowserLookupTable unzips a lookup text of \x01-separated
 * url, parent and sub category lines into a SQLite table and does not leave the extracted text
 * behind. PnPEventsDb creates its table, stores foreground-app rows with or without subevent data,
 * and returns them as a DataTable. Both are read back through queries, and the lines that are
 * compared are put in a fixed order first.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using AnalyzerTestSupport;
using Intel.SUR.Common;
using Xunit;

namespace AnalyzerTask.Tests
{
    public class LookupAndPnPTests
    {
        [Fact]
        public void BrowserLookupTable_BuildsDbFromZippedLookupText()
        {
            using (var folder = new TempFolder())
            {
                using (ZipArchive zip = ZipFile.Open(folder.File(BrowserLookupTable.ZipFileName), ZipArchiveMode.Create))
                using (var writer = new StreamWriter(zip.CreateEntry("lookup.txt").Open()))
                {
                    // Two lines of url, parent category and sub category. The quote in "kid's"
                    // checks that the value is stored intact.
                    writer.Write("news.example\x0001News\x0001World\nkid's.example\x0001Kids\x0001Games\n");
                }
                var logger = new SvcLogger(folder.Path, "test", "log.txt");
                var table = new BrowserLookupTable(folder.Path, @"SOFTWARE\Test", logger);

                Assert.True(table.CreateLookupTableDb());

                // The extracted lookup.txt must be gone once the database is built.
                Assert.False(File.Exists(folder.File("lookup.txt")));
                using (var engine = new DBQueryEngine())
                {
                    engine.InitDBConnection(table.DbFilePath, logger);
                    DataTable rows = engine.RetrieveTableData("select url, approved_parent_category, approved_sub_category from lookup order by url");
                    Assert.Equal(new[] { "kid's.example|Kids|Games", "news.example|News|World" },
                        rows.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
                }
            }
        }

        [Fact]
        public void PnPEventsDb_RoundTripsRowsWithAndWithoutSubevent()
        {
            using (var folder = new TempFolder())
            using (var db = new PnPEventsDb(folder.Path, new SvcLogger(folder.Path, "test", "log.txt")))
            {
                Assert.True(db.InitConnection());
                Assert.True(db.CreatePnPTable());
                // The 125 ms part checks that timestamps keep milliseconds.
                var ts = new DateTime(2024, 3, 4, 10, 0, 0, 125);
                db.AddForegroundAppRow("USB_IN", ts, 1.5, "notepad.exe", ts.AddSeconds(1), 0.5);
                // The second row has no subevent name or duration and is one minute later.
                db.AddForegroundAppRow("USB_OUT", ts.AddMinutes(1), 2, null, ts, null);

                // Sorting by event_name puts USB_IN before USB_OUT.
                DataRow[] rows = db.GetDataTable().Rows.Cast<DataRow>().OrderBy(r => (string)r["event_name"]).ToArray();

                Assert.Equal(2, rows.Length);
                // ts is stored as text in the form yyyy-MM-dd HH:mm:ss.fff.
                Assert.Equal("2024-03-04 10:00:00.125", rows[0]["ts"]);
                // The category is filled in by AddForegroundAppRow itself, not by the caller.
                Assert.Equal("ForegroundApp", rows[0]["subevent_category"]);
                Assert.Equal("notepad.exe", rows[0]["subevent_name"]);
                Assert.Equal(0.5, Convert.ToDouble(rows[0]["subevent_duration"]));
                Assert.Equal("2024-03-04 10:01:00.125", rows[1]["ts"]);
                // The null subevent name is stored as a database null and read back as DBNull.
                Assert.Equal(DBNull.Value, rows[1]["subevent_name"]);
            }
        }
    }
}
