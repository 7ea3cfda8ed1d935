namespace Installer.Core.Services.LoggingServices;

/// <summary>
/// Is told of each new installation detail message.
/// </summary>
public interface ILoggerObserver
{
    void ReactOnNewLogMessage(LoggerMessage message);
}
