/*
 * Builds a collector database with two busy-cursor periods, runs BoundnessEventsAnalyzerTask, and
 * reads back the BOUNDNESSEVENTS table that the task writes into its own database in the data
 * folder.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using AnalyzerTestSupport;
using Intel.SUR.Common;
using Xunit;

namespace BoundnessEventsAnalyzerTask.Tests
{
    public class BoundnessEventsAnalyzerTaskTests
    {
        private const string Guid = "6f1c2d3e-1111-2222-3333-444455556666";

        // Busy for 9 s until editor.exe comes up, later busy for 2 s until viewer.exe comes up.
        private static string BuildDatabase(TempFolder folder)
        {
            var openUtc = new DateTime(2024, 3, 4, 8, 0, 0);
            // The busy period starts ten minutes into the session, on the local clock the builder
            // uses.
            DateTime busy = openUtc + CollectorDbBuilder.DefaultLocalOffset + TimeSpan.FromMinutes(10);
            using (var builder = new CollectorDbBuilder(folder.File("collector.db")))
            {
                builder.AddSession(1, openUtc, openUtc.AddHours(2))
                    .AddCursorState(1, busy, IconStates.Busy)
                    .AddForegroundWindow(1, busy.AddSeconds(9), "editor.exe", 4321)
                    .AddCursorState(1, busy.AddSeconds(10), IconStates.Normal)
                    .AddCursorState(1, busy.AddMinutes(1), IconStates.Busy)
                    .AddForegroundWindow(1, busy.AddMinutes(1).AddSeconds(2), "viewer.exe", 8765);
            }
            return folder.File("collector.db");
        }

        /// <summary>
        /// Opens the task's database by the task's own BoundnessDbName under the data folder and
        /// fails the test if the connection cannot be made; it returns the four event columns for
        /// each row.
        /// </summary>
        private static DataRow[] ReadEvents(string dataFolder)
        {
            using (var db = new DBQueryEngine())
            {
                Assert.True(db.InitDBConnection(Path.Combine(dataFolder, BoundnessEventsAnalyzerTask.BoundnessDbName), null));
                return db.RetrieveTableData("select event_name, value_level1, value_level2, duration_ms from BOUNDNESSEVENTS").Select();
            }
        }

        [Fact]
        public void BusyCursorOfFiveSecondsOrMoreIsOneEventWithTheNextApplication()
        {
            using (var folder = new TempFolder())
            {
                string data = folder.File("data");
                var options = TaskRunner.Options(BuildDatabase(folder), data, Guid);

                TaskRunner.Execute(new BoundnessEventsAnalyzerTask(null), options);

                // The 9 s wait ends when editor.exe (pid 4321) comes up, giving 9000 ms. The later
                // 2 s wait before viewer.exe is under five seconds and adds no row, so exactly one
                // row is expected.
                DataRow row = Assert.Single(ReadEvents(data));
                Assert.Equal(new[] { "Busy", "editor.exe", "4321", "9000" }, row.ItemArray.Select(v => v.ToString()));
            }
        }
    }
}
