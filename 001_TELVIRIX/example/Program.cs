/*
 * Example: lists the supported games and detects each of them.
 * Usage: TelvirixExample (--service URL | --offline) [--storage DIR] [--log]
 *   --service URL   read the catalogue from the game-data service at URL (for instance the stand-in under stubs/)
 *   --offline       ForceOffline: use only the master data shipped in the library and what is stored already
 *   --storage DIR   the storage folder (default: the library's own per-user folder)
 *   --log           verbose library log on the console
 */
using System;
using System.Collections.Generic;
using System.IO;
using TELVIRIX;
using TELVIRIX.Common;

Uri? service = null;
bool offline = false, log = false;
string? storage = null;
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--service" when i + 1 < args.Length: service = new Uri(args[++i]); break;
        case "--offline": offline = true; break;
        case "--storage" when i + 1 < args.Length: storage = args[++i]; break;
        case "--log": log = true; break;
        default: service = null; offline = false; i = args.Length; break;
    }
}

if (service == null == !offline)
{
    Console.Error.WriteLine("Usage: TelvirixExample (--service URL | --offline) [--storage DIR] [--log]");
    return 2;
}

var level = log ? LoggerLevel.Verbose : LoggerLevel.Disabled;
var mode = offline ? TelvirixConfiguration.DownloadOption.ForceOffline : TelvirixConfiguration.DownloadOption.Normal;
var configuration = storage == null
    ? new TelvirixConfiguration(service, level, mode)
    : new TelvirixConfiguration(Path.GetFullPath(storage), service, level, mode);
Console.WriteLine($"Storage folder: {configuration.StorageDirPath}");
var manager = new TELVIRIXManager(configuration);

IntPtr code = manager.ListSupportedGames(out List<GameInfo> games);
Console.WriteLine($"Supported games: {games.Count} (code {Describe(code)})");

foreach (GameInfo game in games)
{
    code = manager.DetectGame(out GameInfo? detected, game.TitleId);
    Console.WriteLine($"  [{game.TitleId}] {game.TitleName}: code {Describe(code)}, " +
                      (detected?.Detected == true ? $"detected, executable {detected.ExecutableLocation}" : "not detected"));
}

manager.ListDetectedGames(out List<GameInfo> detectedGames);
Console.WriteLine($"Detected games: {string.Join(", ", detectedGames)}");
return 0;

static string Describe(IntPtr code) => $"{(int)code} {(ReturnCode)(int)code}";
