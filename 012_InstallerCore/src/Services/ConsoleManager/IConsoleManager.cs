namespace Installer.Core.Services.ConsoleManager;

/// <summary>
/// Writes the installer's messages to the console.
/// </summary>
public interface IConsoleManager
{
    /// <summary>Writes one line; isLogMessage marks a line that comes from the log.</summary>
    void WriteLine(string message, bool isLogMessage);
}
