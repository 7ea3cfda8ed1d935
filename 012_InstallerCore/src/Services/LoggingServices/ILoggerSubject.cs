namespace Installer.Core.Services.LoggingServices;

/// <summary>
/// Hands each logged message to the registered observers.
/// </summary>
public interface ILoggerSubject
{
    void RegisterObserver(ILoggerObserver observer);
    void UnregisterObserver(ILoggerObserver observer);
    void NotifyObservers(LoggerMessage message);
}
