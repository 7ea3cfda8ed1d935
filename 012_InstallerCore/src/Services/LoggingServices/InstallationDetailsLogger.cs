/*
 * Collects installation detail messages and passes each one to the registered observers. Both Log
 * overloads give the text and parameters to the converter. A null result, which the converter
 * returns on bad input, is dropped. Any other message is first stored in memory and then
 * broadcast, so observers only ever see messages that were formatted successfully.
 */
using System;
using System.Collections.Generic;

namespace Installer.Core.Services.LoggingServices
{
    public class InstallationDetailsLogger : IInstallationDetailsLogger, ILoggerSubject
    {
        private readonly IInstallationDetailsMessageConverter _installationDetailsMessageConverter;
        private readonly List<LoggerMessage> _loggedMessages = new List<LoggerMessage>();
        private readonly List<ILoggerObserver> _observers = new List<ILoggerObserver>();

        public InstallationDetailsLogger(IInstallationDetailsMessageConverter installationDetailsMessageConverter)
        {
            _installationDetailsMessageConverter = installationDetailsMessageConverter ?? throw new ArgumentNullException(nameof(installationDetailsMessageConverter));
        }

        public void Log(string message, params object[] messageParameters)
        {
            var loggerMessage = _installationDetailsMessageConverter.ConvertToLoggerMessage(message, messageParameters);
            if (loggerMessage != null)
            {
                _loggedMessages.Add(loggerMessage);
                NotifyObservers(loggerMessage);
            }
        }
        public void Log(string message, LoggerMessage.MessageType type, params object[] messageParameters)
        {
            var loggerMessage = _installationDetailsMessageConverter.ConvertToLoggerMessage(message, type, messageParameters);
            if (loggerMessage != null)
            {
                _loggedMessages.Add(loggerMessage);
                NotifyObservers(loggerMessage);
            }
        }

        public void RegisterObserver(ILoggerObserver observer)
        {
            // Duplicate registrations are ignored, so each observer is notified only once per
            // message.
            if (!_observers.Contains(observer))
            {
                _observers.Add(observer);
            }
        }

        public void UnregisterObserver(ILoggerObserver observer)
        {
            if (_observers.Contains(observer))
            {
                _observers.Remove(observer);
            }
        }

        /// <summary>
        /// Observers are called one after another in registration order. If one of them throws, the
        /// loop stops and the exception reaches the Log caller, although the message is already
        /// stored. An observer that registers or unregisters from inside its callback changes the
        /// list during the foreach, and that throws.
        /// </summary>
        public void NotifyObservers(LoggerMessage message)
        {
            foreach (var observer in _observers)
            {
                observer.ReactOnNewLogMessage(message);
            }
        }
    }
}
