/*
 * Holds the text of a log entry and its severity, and neither can change; the one-argument
 * constructor sets the severity to Info.
 */
namespace Installer.Core.Services.LoggingServices
{
    public class LoggerMessage
    {
        public enum MessageType
        {
            Info,
            Error,
            Warning
        }

        public LoggerMessage(string message)
        {
            this.Message = message;
            Type = MessageType.Info;
        }

        public LoggerMessage(string message, MessageType type)
        {
            this.Message = message;
            Type = type;
        }

        public string Message { get; }

        public MessageType Type { get; }
    }
}
