/*
 * Stand-in for the game-data web service (the "gameplay API") that TELVIRIX's GameplayApi reads the game catalogue
 * from. It answers the three GET requests GameplayApi sends, from a JSON catalogue file:
 *   telvirix/getdetectiongames             all games (the master JSON: an array of games)
 *   telvirix/getdetectiondataversion       {"version": N}, the catalogue's data version
 *   telvirix/getdetectiongames/{titleId}   one game (404 when the catalogue has no such title)
 * Paths are compared without regard to case. The catalogue file is {"version": N, "games": [ ...games... ]}, each
 * game in the shape TELVIRIX reads (titleId, name, appType, detectionActions, startupArguments); it is read on every
 * request, so edits show at once. Serves on 127.0.0.1 only.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameplayApiService;

public sealed class CatalogueService : IDisposable
{
    private const string GamesPath = "telvirix/getdetectiongames";
    private const string VersionPath = "telvirix/getdetectiondataversion";

    private readonly HttpListener _listener = new();
    private readonly string _cataloguePath;

    public CatalogueService(int port, string cataloguePath)
    {
        _cataloguePath = cataloguePath;
        BaseAddress = new Uri($"http://127.0.0.1:{port}/");
        _listener.Prefixes.Add(BaseAddress.ToString());
    }

    public Uri BaseAddress { get; }

    public void Start()
    {
        _listener.Start();
        Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            try
            {
                var (status, body) = Answer(context.Request.HttpMethod, context.Request.Url!.AbsolutePath);
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {status}");
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
            }
            catch (Exception e)
            {
                Console.WriteLine($"Error: {e.Message}");
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
            }
        }
    }

    private (int Status, string Body) Answer(string method, string path)
    {
        if (method != "GET")
        {
            return (405, "");
        }

        path = path.Trim('/');
        var catalogue = JsonNode.Parse(File.ReadAllText(_cataloguePath))!;
        var games = catalogue["games"]!.AsArray();

        if (path.Equals(GamesPath, StringComparison.OrdinalIgnoreCase))
        {
            return (200, games.ToJsonString());
        }

        if (path.Equals(VersionPath, StringComparison.OrdinalIgnoreCase))
        {
            return (200, new JsonObject { ["version"] = catalogue["version"]!.GetValue<int>() }.ToJsonString());
        }

        if (path.StartsWith(GamesPath + "/", StringComparison.OrdinalIgnoreCase) &&
            int.TryParse(path[(GamesPath.Length + 1)..], out var titleId))
        {
            var game = games.FirstOrDefault(g => g!["titleId"]!.GetValue<int>() == titleId);
            return game == null ? (404, "") : (200, game.ToJsonString());
        }

        return (404, "");
    }

    public void Dispose() => _listener.Close();
}
