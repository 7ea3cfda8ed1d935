/*
 * Stand-in for the game-data web service that TELVIRIX reads its game catalogue from (see CatalogueService).
 * Usage: GameplayApiService [--port N] [--catalogue FILE]
 * The port comes from --port, else the GAMEPLAYAPI_PORT environment variable, else 5080; the catalogue from
 * --catalogue, else catalogue.json beside the program. Stops on Ctrl+C or SIGTERM.
 */
using System;
using System.IO;
using System.Threading;

namespace GameplayApiService;

public static class Program
{
    public static int Main(string[] args)
    {
        int port = int.TryParse(Environment.GetEnvironmentVariable("GAMEPLAYAPI_PORT"), out var envPort) ? envPort : 5080;
        string cataloguePath = Path.Combine(AppContext.BaseDirectory, "catalogue.json");

        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port" when int.TryParse(args[i + 1], out var argPort):
                    port = argPort;
                    break;
                case "--catalogue":
                    cataloguePath = Path.GetFullPath(args[i + 1]);
                    break;
                default:
                    Console.Error.WriteLine("Usage: GameplayApiService [--port N] [--catalogue FILE]");
                    return 2;
            }
        }

        if (!File.Exists(cataloguePath))
        {
            Console.Error.WriteLine($"Catalogue file not found: {cataloguePath}");
            return 1;
        }

        using var service = new CatalogueService(port, cataloguePath);
        service.Start();
        Console.WriteLine($"Serving {cataloguePath} on {service.BaseAddress}");

        using var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
        stop.Wait();

        return 0;
    }
}
