/*
 * Gives each test a fresh folder under the system temp path, named by a new GUID. The test writes
 * game files there, plus a catalogue JSON that CatalogueService serves on a free loopback port.
 * Manager builds a new TELVIRIXManager over the folder's store subfolder and ServiceAddress, so
 * successive managers share stored data; ServiceAddress stays null until Serve runs. Dispose stops
 * the service and deletes the whole folder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using GameplayApiService;
using TELVIRIX.Common;

namespace TELVIRIX.Tests;

/// <summary>A temporary folder holding the storage folder, game files, and a catalogue served by the stand-in.</summary>
internal sealed class Site : IDisposable
{
    /// <summary>
    /// Null until Serve runs; StopService copes with that through its null-conditional call.
    /// </summary>
    private CatalogueService _service;

    public Site()
    {
        // The library blocks on its HTTP calls and the stand-in serves in this process: give both pool threads.
        ThreadPool.SetMinThreads(16, 16);
        Root = Path.Combine(Path.GetTempPath(), "telvirix-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Root);
    }

    public string Root { get; }

    public Uri ServiceAddress { get; private set; }

    public string MakeFile(string relativePath)
    {
        var path = Path.Combine(Root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, "game");
        return path;
    }

    /// <summary>Writes the catalogue ({"version": 1, "games": games}) and serves it.</summary>
    public void Serve(object[] games)
    {
        var cataloguePath = Path.Combine(Root, "catalogue.json");
        File.WriteAllText(cataloguePath, JsonSerializer.Serialize(new { version = 1, games }));
        // Listening on port 0 makes the system pick a free port, which is read and then released
        // so CatalogueService can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _service = new CatalogueService(port, cataloguePath);
        _service.Start();
        ServiceAddress = _service.BaseAddress;
    }

    public void StopService() => _service?.Dispose();

    public TELVIRIXManager Manager(TelvirixConfiguration.DownloadOption mode) =>
        new(new TelvirixConfiguration(Path.Combine(Root, "store"), ServiceAddress, LoggerLevel.Disabled, mode));

    public static object Game(int titleId, string name, params (int ActionId, string Arguments)[] actions)
    {
        // Each action's id is titleId*10 plus the priority before its increment, and priorities
        // count from 1. For 2004 with two actions this gives ids 20040 and 20041 with priorities 1
        // and 2.
        int priority = 0;
        return new
        {
            titleId,
            name,
            appType = 0,
            detectionActions = Array.ConvertAll(actions, a => (object)new
                { id = titleId * 10 + priority, actionId = a.ActionId, arguments = a.Arguments, priority = ++priority }),
            startupArguments = Array.Empty<object>()
        };
    }

    public void Dispose()
    {
        StopService();
        Directory.Delete(Root, true);
    }
}
