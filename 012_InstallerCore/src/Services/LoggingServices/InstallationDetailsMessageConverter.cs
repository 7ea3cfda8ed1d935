/*
 * Fills a composite message template with its arguments using the invariant culture, then wraps
 * the result in a LoggerMessage, either of type Info or of the given type. Any failure is logged
 * and gives a null result that callers must check for. Failures include a null template, a null
 * argument, and placeholders that don't fit the arguments.
 */
using System;
using System.Globalization;
using System.Linq;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.LoggingServices
{
    public class InstallationDetailsMessageConverter : IInstallationDetailsMessageConverter
    {
        public LoggerMessage ConvertToLoggerMessage(string message, params object[] messageParameters)
        {
            try
            {
                if (message == null)
                {
                    throw new ArgumentNullException(nameof(message));
                }
                // Null arguments are refused even though string.Format would print them as empty;
                // a null params array makes Any throw ArgumentNullException, which is caught the
                // same way.
                if (messageParameters.Any(parameter => parameter == null))
                {
                    throw new ArgumentException($"One of the '{message}' message parameters is null");
                }

                // Example: "Installed {0} of {1}" with 3 and 5 gives "Installed 3 of 5"; a {2}
                // placeholder with only two arguments throws FormatException, which gives null.
                message = string.Format(CultureInfo.InvariantCulture, message, messageParameters);
                return new LoggerMessage(message);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while converting message to logger message");
            }
            return null;
        }

        public LoggerMessage ConvertToLoggerMessage(string message, LoggerMessage.MessageType type, params object[] messageParameters)
        {

            try
            {
                if (message == null)
                {
                    throw new ArgumentNullException(nameof(message));
                }

                // Same checks as the Info overload; only the message type passed on differs.
                if (messageParameters.Any(parameter => parameter == null))
                {
                    throw new ArgumentException($"One of the '{message}' message parameters is null");
                }

                message = string.Format(CultureInfo.InvariantCulture, message, messageParameters);
                return new LoggerMessage(message, type);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while converting message to logger message");
            }
            return null;
        }
    }
}
