using Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;

namespace Installer.Core.Services.ConsoleManager;

/// <summary>
/// Writes the installer's own messages (parse errors, help) to the console always, and the log's
/// lines only when the parsed switches ask for the full log (--outputFullLog).
/// </summary>
public class ConsoleManager : IConsoleManager
{
    private readonly Func<Switches?> _parsedSwitches;

    /// <param name="parsedSwitches">Reads the switches of the last successful parse (null before it).</param>
    public ConsoleManager(Func<Switches?> parsedSwitches)
    {
        _parsedSwitches = parsedSwitches;
    }

    public void WriteLine(string message, bool isLogMessage)
    {
        if (isLogMessage && _parsedSwitches()?.OutputFullLog != true)
        {
            return;
        }

        Console.WriteLine(message);
    }
}
