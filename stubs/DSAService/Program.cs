/*
 * Stands in for the local driver-update service (Windows service "DSAService") that part 004's client
 * (DSAIntegration.IdsaPackageManager) talks to over HTTP. It listens on 127.0.0.1 at the first free port of
 * the client's list (RestConfig.HttpBindingPorts) and answers the client's requests: ping, scan and
 * forced-refresh scan (the updates and devices come from a JSON data file, updates.json beside the program
 * or the path given as the first argument), download with progress over a few polls and cancel, install
 * with progress, settings get/set (kept while it runs) and the remaining forced refreshes.
 * Every request is written to standard output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DSAService
{
    internal static class Program
    {
        /// <summary>The ports the client tries, in its order.</summary>
        private static readonly int[] Ports = { 28385, 28386, 28387, 28388, 28389 };

        private static int Main(string[] args)
        {
            var dataPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "updates.json");
            var service = new UpdateService(JsonNode.Parse(File.ReadAllText(dataPath), UpdateService.NodeOptions)!.AsObject());

            HttpListener listener = null;
            foreach (var port in Ports)
            {
                var candidate = new HttpListener();
                candidate.Prefixes.Add($"http://127.0.0.1:{port}/");
                try
                {
                    candidate.Start();
                    listener = candidate;
                    Console.WriteLine($"DSAService stand-in listening on http://127.0.0.1:{port}/ with data {dataPath}");
                    break;
                }
                catch (HttpListenerException)
                {
                    candidate.Close();
                }
            }

            if (listener == null)
            {
                Console.Error.WriteLine("DSAService stand-in: none of the ports is free: " + string.Join(", ", Ports));
                return 1;
            }

            while (true)
            {
                var context = listener.GetContext();
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url!.PathAndQuery} {body}".TrimEnd());

                int status;
                string reply;
                try
                {
                    (status, reply) = service.Handle(context.Request.HttpMethod, context.Request.Url, body);
                }
                catch (Exception e)
                {
                    (status, reply) = (400, JsonSerializer.Serialize(new { error = e.Message }));
                }

                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
        }
    }

    /// <summary>
    /// The service's state: the offers of the data file, the settings, the remaining refreshes and the
    /// downloads and installs under way. Requests are served one at a time.
    /// </summary>
    internal class UpdateService
    {
        public static readonly JsonNodeOptions NodeOptions = new() { PropertyNameCaseInsensitive = true };

        // Numbers of the client's DownloadState and InstallationStatus enums (part 003).
        private const int Downloading = 3, Downloaded = 5, DownloadCancelled = 9;
        private const int InstallSuccess = 0, InstallFailed = 1, AwaitingReboot = 2, InstallUnstarted = 4, Installing = 5;

        /// <summary>Polls of install progress an install takes before it ends.</summary>
        private const int InstallPolls = 3;

        private readonly JsonObject _data;
        private int _remainingRefreshes;
        private DateTime? _lastScan;
        private readonly Dictionary<int, (long Size, long Bytes, int Status)> _downloads = new();
        private readonly Dictionary<int, (int Polls, int Status, string ErrorCode)> _installs = new();

        public UpdateService(JsonObject data)
        {
            _data = data;
            _remainingRefreshes = (int?)data["remainingRefreshes"] ?? 10;
        }

        public (int Status, string Reply) Handle(string method, Uri url, string body)
        {
            var path = url.AbsolutePath;
            var apiStart = path.IndexOf("/v1.0/", StringComparison.Ordinal);
            var command = apiStart < 0 ? path : path[(apiStart + "/v1.0/".Length)..];
            var query = System.Web.HttpUtility.ParseQueryString(url.Query);

            switch (method, command)
            {
                case ("GET", "ping"):
                    return (200, new JsonObject { ["id"] = int.Parse(query["id"]!) * 2 }.ToJsonString());
                case ("GET", "detect/getproductsanddownloads"):
                    return (200, Scan(false));
                case ("GET", "detect/getproductsanddownloadsrefresh"):
                    return (200, Scan(true));
                case ("GET", "settings/get"):
                    return (200, _data["settings"]!.ToJsonString());
                case ("POST", "settings/set"):
                    return (200, SetSetting(body));
                case ("GET", "settings/remainingrefreshes"):
                    return (200, new JsonObject { ["remainingRefreshes"] = _remainingRefreshes }.ToJsonString());
                case ("POST", "download"):
                    return StartDownloads(body);
                case ("GET", "download/progress"):
                    return (200, DownloadProgress());
                case ("POST", "download/cancel"):
                    return CancelDownload(body);
                case ("POST", "install"):
                    return StartInstalls(body);
                case ("GET", "install/progress"):
                    return (200, InstallProgress());
                default:
                    return (404, new JsonObject { ["error"] = $"unknown request {method} {command}" }.ToJsonString());
            }
        }

        /// <summary>
        /// A plain scan answers from the last scan when there was one; a forced refresh scans anew and uses
        /// up one remaining refresh, and with none left it answers from the last scan too.
        /// </summary>
        private string Scan(bool forceRefresh)
        {
            var fromCache = _lastScan != null && (!forceRefresh || _remainingRefreshes == 0);
            if (!fromCache)
            {
                _lastScan = DateTime.UtcNow;
                if (forceRefresh && _remainingRefreshes > 0)
                {
                    _remainingRefreshes--;
                }
            }

            return new JsonObject
            {
                ["fromCache"] = fromCache,
                ["lastUpdatedDate"] = _lastScan!.Value.ToString("o"),
                ["availableUpdates"] = _data["availableUpdates"]!.DeepClone(),
                ["devicesAndDrivers"] = _data["devicesAndDrivers"]!.DeepClone()
            }.ToJsonString();
        }

        private string SetSetting(string body)
        {
            var setting = JsonNode.Parse(body, NodeOptions)!;
            var name = (string)setting["name"];
            var stored = _data["settings"]!.AsArray().FirstOrDefault(o => (string)o!["name"] == name);
            if (stored == null)
            {
                return new JsonObject { ["success"] = false, ["errorCode"] = 1 }.ToJsonString();
            }

            stored["value"] = (string)setting["value"];
            return new JsonObject { ["success"] = true, ["errorCode"] = 0 }.ToJsonString();
        }

        private JsonNode FindUpdate(int id)
        {
            return _data["availableUpdates"]!.AsArray().FirstOrDefault(o => (int)o!["id"]! == id);
        }

        private static (int, string) NotFound(int id)
        {
            return (404, new JsonObject { ["error"] = $"no update {id}" }.ToJsonString());
        }

        private (int, string) StartDownloads(string body)
        {
            var ids = JsonNode.Parse(body, NodeOptions)!["ids"]!.AsArray().Select(o => (int)o!).ToList();
            foreach (var id in ids)
            {
                var update = FindUpdate(id);
                if (update == null)
                {
                    return NotFound(id);
                }

                var size = (long?)update["fileSize"] ?? 0;
                _downloads[id] = (size, 0, size > 0 ? Downloading : Downloaded);
            }

            return (200, new JsonObject { ["success"] = true }.ToJsonString());
        }

        /// <summary>Each poll moves every running download on by a quarter of its size.</summary>
        private string DownloadProgress()
        {
            foreach (var id in _downloads.Keys.ToList())
            {
                var download = _downloads[id];
                if (download.Status != Downloading)
                {
                    continue;
                }

                download.Bytes = Math.Min(download.Size, download.Bytes + (download.Size + 3) / 4);
                if (download.Bytes == download.Size)
                {
                    download.Status = Downloaded;
                    FindUpdate(id)!["previouslyDownloaded"] = true;
                }

                _downloads[id] = download;
            }

            var downloads = new JsonArray();
            foreach (var (id, download) in _downloads)
            {
                downloads.Add(new JsonObject
                {
                    ["id"] = id, ["size"] = download.Size, ["bytesDownloaded"] = download.Bytes, ["status"] = download.Status
                });
            }

            return new JsonObject { ["downloads"] = downloads }.ToJsonString();
        }

        private (int, string) CancelDownload(string body)
        {
            var id = (int)JsonNode.Parse(body, NodeOptions)!["id"]!;
            if (!_downloads.TryGetValue(id, out var download))
            {
                return NotFound(id);
            }

            if (download.Status == Downloading)
            {
                _downloads[id] = (download.Size, download.Bytes, DownloadCancelled);
            }

            return (200, new JsonObject { ["success"] = true }.ToJsonString());
        }

        /// <summary>An update installs only once it has been downloaded; otherwise its install fails.</summary>
        private (int, string) StartInstalls(string body)
        {
            var ids = JsonNode.Parse(body, NodeOptions)!["ids"]!.AsArray().Select(o => (int)o!).ToList();
            foreach (var id in ids)
            {
                var update = FindUpdate(id);
                if (update == null)
                {
                    return NotFound(id);
                }

                _installs[id] = (bool?)update["previouslyDownloaded"] == true
                    ? (0, InstallUnstarted, null)
                    : (0, InstallFailed, "NotDownloaded");
            }

            return (200, new JsonObject { ["success"] = true }.ToJsonString());
        }

        /// <summary>
        /// Each poll moves a running install on; after a few polls it ends with success, or awaiting a
        /// reboot when its update says it requires one.
        /// </summary>
        private string InstallProgress()
        {
            foreach (var id in _installs.Keys.ToList())
            {
                var install = _installs[id];
                if (install.Status != InstallUnstarted && install.Status != Installing)
                {
                    continue;
                }

                install.Polls++;
                install.Status = install.Polls < InstallPolls
                    ? Installing
                    : (bool?)FindUpdate(id)!["requiresReboot"] == true ? AwaitingReboot : InstallSuccess;
                _installs[id] = install;
            }

            var installs = new JsonArray();
            foreach (var (id, install) in _installs)
            {
                installs.Add(new JsonObject { ["id"] = id, ["status"] = install.Status, ["errorCode"] = install.ErrorCode });
            }

            return new JsonObject { ["installs"] = installs }.ToJsonString();
        }
    }
}
