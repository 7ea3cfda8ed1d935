namespace Installer.Core.Services.LoggingServices;

/// <summary>
/// Logs the installation details shown to the user.
/// </summary>
public interface IInstallationDetailsLogger
{
    void Log(string message, params object[] messageParameters);
    void Log(string message, LoggerMessage.MessageType type, params object[] messageParameters);
}
