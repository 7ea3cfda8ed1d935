using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

// The tests start the stand-in update service on the client's ports; classes must not run at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DSAIntegration.Tests
{
    /// <summary>
    /// Runs the stand-in update service (program DSAService, built beside the tests) on a small data file
    /// written here, and keeps the requests it logs.
    /// </summary>
    public sealed class StandInService : IDisposable
    {
        // Updates 1 and 3 are Graphics, 2 Wireless, 4 Bluetooth; 3 and 4 are downloaded already, 4 needs a reboot.
        private const string Data = """
        {
          "remainingRefreshes": 5,
          "settings": [ { "name": "BetaOptIn", "value": "False" } ],
          "availableUpdates": [
            { "id": 1, "name": "Graphics A", "version": "1.0", "fileSize": 4000, "previouslyDownloaded": false },
            { "id": 2, "name": "Wireless", "version": "2.0", "fileSize": 4000, "previouslyDownloaded": false },
            { "id": 3, "name": "Graphics B", "version": "3.0", "fileSize": 4000, "previouslyDownloaded": true },
            { "id": 4, "name": "Bluetooth", "version": "4.0", "fileSize": 4000, "previouslyDownloaded": true, "requiresReboot": true }
          ],
          "devicesAndDrivers": { "categories": {
            "Graphics": { "name": "Graphics", "devices": [ { "name": "GPU", "updateIds": [ 1, 3 ] } ] },
            "Wireless": { "name": "Wireless", "devices": [ { "name": "WLAN", "updateIds": [ 2 ] } ] },
            "Bluetooth": { "name": "Bluetooth", "devices": [ { "name": "BT", "updateIds": [ 4 ] } ] }
          } }
        }
        """;

        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), $"dsa-stand-in-{Guid.NewGuid():N}.json");
        private readonly Process _process;
        private readonly List<string> _log = new();

        public StandInService()
        {
            File.WriteAllText(_dataPath, Data);
            var program = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "DSAService.exe" : "DSAService");
            _process = new Process { StartInfo = new ProcessStartInfo(program, _dataPath) { RedirectStandardOutput = true } };
            _process.OutputDataReceived += (_, e) =>
            {
                if (e.Data != null)
                {
                    lock (_log) _log.Add(e.Data);
                }
            };
            _process.Start();
            _process.BeginOutputReadLine();
            if (!WaitForLog(0, "listening"))
            {
                Dispose();
                throw new InvalidOperationException("The stand-in update service did not start.");
            }
        }

        public int LogCount
        {
            get { lock (_log) return _log.Count; }
        }

        /// <summary>Waits a little for a request line containing the fragment, logged after line <paramref name="from"/>.</summary>
        public bool WaitForLog(int from, string fragment)
        {
            for (var i = 0; i < 100; i++)
            {
                lock (_log)
                {
                    if (_log.Skip(from).Any(o => o.Contains(fragment))) return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        public void Dispose()
        {
            _process.Kill(true);
            _process.WaitForExit();
            _process.Dispose();
            File.Delete(_dataPath);
        }
    }
}
