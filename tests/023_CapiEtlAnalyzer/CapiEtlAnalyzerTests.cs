/*
 * Covers CAPIEvents in two steps and the task end to end. ParseCAPIEvent takes a binary record
 * built by Blob and returns 0, -1 or -2. Analyze turns parsed events into hourly call counts.
 * CapiEtlAnalyzerTask logs an unreadable ETL file instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using AnalyzerTestSupport;
using Xunit;

namespace CapiEtlAnalyzer.Tests
{
    public class CapiEtlAnalyzerTests
    {
        private const string Guid = "6f1c2d3e-1111-2222-3333-444455556666";
        private static readonly DateTime OpenUtc = new DateTime(2024, 3, 4, 8, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A CAPI event as the parser reads it: version, API name (58 bytes), parameter count, return
        /// value, then 64 bytes per parameter (name 55 bytes, type, 8-byte value).
        /// </summary>
        private static byte[] Blob(byte version, string api, params (string name, CapiParamTypes type, long value)[] parameters)
        {
            // The 64-byte header holds the version at byte 0, the name from byte 1 up to byte 58,
            // the parameter count at byte 59 and a 4-byte return value at bytes 60 to 63; each
            // parameter then takes 64 bytes, so two parameters make 192 bytes.
            var blob = new byte[64 + 64 * parameters.Length];
            blob[0] = version;
            Encoding.UTF8.GetBytes(api).CopyTo(blob, 1);
            blob[59] = (byte)parameters.Length;
            // Every blob returns 7; GetBytes of an int gives four bytes, which fill bytes 60 to
            // 63.
            BitConverter.GetBytes(7).CopyTo(blob, 60);
            for (int i = 0; i < parameters.Length; i++)
            {
                // Parameter i starts at 64 + 64 * i, for example 128 for the second; its type byte
                // sits at offset + 55 and its value fills offset + 56 to offset + 63.
                int offset = 64 + 64 * i;
                Encoding.UTF8.GetBytes(parameters[i].name).CopyTo(blob, offset);
                blob[offset + 55] = (byte)parameters[i].type;
                BitConverter.GetBytes(parameters[i].value).CopyTo(blob, offset + 56);
            }
            return blob;
        }

        private static (string db, string data) Database(TempFolder folder)
        {
            string db = folder.File("collector.db");
            using (var builder = new CollectorDbBuilder(db))
            {
                builder.AddSession(1, OpenUtc, OpenUtc.AddHours(2));
            }
            return (db, Path.Combine(folder.Path, "data"));
        }

        [Fact]
        public void ParseCAPIEvent_ReadsTheBlobAndRefusesAWrongVersionOrSize()
        {
            var events = new CAPIEvents();
            // Version 16 with two known parameter types parses and returns 0; the double is passed
            // as its raw bit pattern. Version 15 gives -1, a 10-byte buffer shorter than the
            // header gives -2, and the undefined type value 9 also gives -2.
            Assert.Equal(0, events.ParseCAPIEvent(Blob(16, "SetBrightness", ("Level", CapiParamTypes.CapiParamInt32, 80), ("Gamma", CapiParamTypes.CapiParamDouble, BitConverter.DoubleToInt64Bits(2.2))), DateTime.Now));
            Assert.Equal(-1, events.ParseCAPIEvent(Blob(15, "SetBrightness"), DateTime.Now));
            Assert.Equal(-2, events.ParseCAPIEvent(new byte[10], DateTime.Now));
            Assert.Equal(-2, events.ParseCAPIEvent(Blob(16, "SetBrightness", ("Level", (CapiParamTypes)9, 1)), DateTime.Now));
        }

        [Fact]
        public void Analyze_CountsTheCallsOfEachApiPerHour()
        {
            using (var folder = new TempFolder())
            {
                var (db, data) = Database(folder);
                var events = new CAPIEvents();
                // Event times are on the machine's local clock, taken from ToLocalTime of the
                // session start.
                DateTime local = OpenUtc.ToLocalTime();
                events.ParseCAPIEvent(Blob(16, "SetBrightness", ("Level", CapiParamTypes.CapiParamInt32, 80), ("Mode", CapiParamTypes.CapiParamUint32, 1)), local.AddMinutes(10));
                events.ParseCAPIEvent(Blob(16, "SetBrightness"), local.AddMinutes(20));
                events.ParseCAPIEvent(Blob(16, "GetMode"), local.AddMinutes(90));
                var task = new CapiEtlAnalyzerTask(null);
                var options = TaskRunner.Options(db, data, Guid);
                // Analyze receives both the options and the task carrying them.
                task.ExecutionOption = options;

                events.Analyze(options, task);

                string[] interval = { Guid, "2024-03-04 08:00:00", "2024-03-04 10:00:00", "2024-03-04 10:00:00", "2024-03-04 12:00:00" };
                string[][] lines = TaskRunner.ReadReport(data, CAPIEvents.CapiEventsFilePrefix);
                Assert.All(lines, line => Assert.Equal(interval, line.Take(5)));
                // Hours are printed as UTC starts. The calls at 08:10 and 08:20 count 2 for
                // SetBrightness in the 08:00 hour, and the 09:30 call counts 1 for GetMode in the
                // 09:00 hour.
                Assert.Equal(new[] { "2024-03-04 08:00:00", "60", "SetBrightness", "2", "0" }, lines[0].Skip(5));
                Assert.Equal(new[] { "2024-03-04 09:00:00", "60", "GetMode", "1", "0" }, lines[1].Skip(5));
                Assert.Equal(2, lines.Length);
            }
        }

        [Fact]
        public void Execute_AnEtlFileThatCannotBeRead_IsLoggedNotThrown()
        {
            using (var folder = new TempFolder())
            {
                var (db, data) = Database(folder);
                Directory.CreateDirectory(data);
                // 256 zero bytes under a session trace name, which the task finds but cannot
                // parse.
                File.WriteAllBytes(Path.Combine(data, "CAPISession1.etl"), new byte[256]);

                TaskRunner.Execute(new CapiEtlAnalyzerTask(null), TaskRunner.Options(db, data, Guid));

                Assert.Contains("ATL_ERROR_DATA_INVALID\x01" + "Exception while running CapiEtlAnalyzerTask", TaskRunner.ReadLog(data));
                Assert.Empty(Directory.GetFiles(data, "*.V8"));
            }
        }
    }
}
