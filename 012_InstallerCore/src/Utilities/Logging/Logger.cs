/*
 * Routes every message to NLog file targets and to the console, and falls back to the Windows
 * Application event log when file logging is not ready or fails. All state is static and shared.
 * PrepareLogger must run first: it stores the args parser and console manager, adds one file
 * target and rule per path, and builds the ILoggerFactory through a small service provider. Until
 * then console output is skipped because the console manager is null, and only error-level
 * messages reach anything, through the event log. Each public method writes the same text to the
 * logger and then to the console.
 */
using Installer.Core.Helpers;
using Installer.Core.Services.CommandLineArgsParser;
using Installer.Core.Services.ConsoleManager;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NLog.Config;
using NLog.Extensions.Logging;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Installer.Core.Utilities.Logging
{
    public static class Logger
    {
        /// <summary>
        /// Shared by every PrepareLogger call; targets and rules accumulate here and are handed to
        /// NLog when BuildDi runs.
        /// </summary>
        private static LoggingConfiguration _loggingConfiguration = new LoggingConfiguration();
        private static IList<string> LogFilePaths { get; set; } = new List<string>();
        private static IArgsParserService? _argsParserService;
        private static IConsoleManager? _consoleManager;
        public static bool IsLoggerPrepared { get; private set; }
        private static ILoggerFactory LoggerFactory { get; set; }

        /// <summary>
        /// Can run more than once: new paths get further target names, and a new factory is built
        /// over the grown configuration.
        /// </summary>
        public static void PrepareLogger(IArgsParserService argsParserService, IConsoleManager consoleManager, IEnumerable<string> logFilePaths)
        {
            _argsParserService = argsParserService;
            _consoleManager = consoleManager;

            foreach (var logFilePath in logFilePaths)
            {
                // The name is computed before the path is added, so the first path becomes
                // logfile1 and the second logfile2.
                AddLogFileToLogConfiguration(GetNextFileTargetName(), logFilePath);
                LogFilePaths.Add(logFilePath);
            }

            // IsLoggerPrepared is set only after the factory exists, so a throw here leaves
            // logging in the not-ready state.
            LoggerFactory = BuildDi().GetService<ILoggerFactory>() ?? throw new InvalidOperationException("Cannot continue preparing logger. The ILoggerFactory service is NULL.");
            IsLoggerPrepared = true;
        }

        public static void Exception(Exception? exception)
        {
            if (exception == null)
                return;

            var exceptionMessage = exception.ToString();
            LogMessageToILogger(exceptionMessage, LogLevel.Error);
            LogMessageToConsole(exceptionMessage);
        }

        public static void Exception(Exception? exception, string additionalMessage)
        {
            if (exception == null)
                return;

            // With an empty or null additionalMessage only exception.Message is written, without
            // the stack trace. Otherwise the text is the additional message, then a new line with
            // Details: and the full exception text.
            var messageWithException = string.IsNullOrEmpty(additionalMessage)
                ? exception.Message
                : $"{additionalMessage}.\nDetails: {exception}.";

            LogMessageToILogger(messageWithException, LogLevel.Error);
            LogMessageToConsole(messageWithException);
        }

        public static void Message(string message)
        {
            LogMessageToILogger(message, LogLevel.Information);
            LogMessageToConsole(message);
        }

        public static void Error(string message)
        {
            LogMessageToILogger(message, LogLevel.Error);
            LogMessageToConsole(message);
        }

        public static void Warning(string message)
        {
            LogMessageToILogger(message, LogLevel.Warning);
            LogMessageToConsole(message);
        }

        private static IServiceProvider BuildDi()
        {
            return new ServiceCollection()
                .AddLogging(loggingBuilder =>
                {
                    // Providers are cleared so that only NLog writes, and the Trace minimum lets
                    // every level through to the NLog rules.
                    loggingBuilder.ClearProviders();
                    loggingBuilder.AddNLog(_loggingConfiguration);
                    loggingBuilder.SetMinimumLevel(LogLevel.Trace);
                })
                .BuildServiceProvider();
        }

        private static void AddLogFileToLogConfiguration(string logName, string logFilePath)
        {
            using var logFileTarget = new FileTarget(logName)
            {
                FileName = logFilePath,
                Layout = "${date}|${level:uppercase=true}|${message} ${exception}|${logger}|${all-event-properties}",
                DeleteOldFileOnStartup = false,
                ArchiveOldFileOnStartup = false,
                KeepFileOpen = true,
                ConcurrentWrites = true,
            };
            _loggingConfiguration.AddTarget(logFileTarget);
            // Each file target gets its own rule covering Trace to Fatal, so every message goes to
            // every file.
            _loggingConfiguration.AddRule(NLog.LogLevel.Trace, NLog.LogLevel.Fatal, logName);
        }

        private static string GetNextFileTargetName()
        {
            return $"logfile{LogFilePaths.Count + 1}";
        }

        private static void LogMessageToILogger(string? message, LogLevel logLevel)
        {
            try
            {
                // Before preparation, or for a null message, the text never reaches NLog; only
                // Error level goes on to the event log.
                if (message == null || LoggerFactory == null || !IsLoggerPrepared)
                {
                    if(logLevel == LogLevel.Error)
                        LogMessageToEventLog(message,System.Diagnostics.EventLogEntryType.Error);

                    return;
                }

                message = message ?? "Generic error";
                var finalMessage = LoggerHelpers.GetFinalMessageForLogging(message);
                LoggerFactory.CreateLogger(string.Empty).Log(logLevel, finalMessage);
            }
            catch (Exception e)
            {
                // A failure while writing is reported on the console and in the event log, with
                // the original message and the error text.
                var messageToConsole = "Something went wrong while writing message to log file. " +
                                       $"\nMessage: \"{message}\"" +
                                       $"\nError details: \"{e.Message}\"";

                _consoleManager?.WriteLine(messageToConsole, true);
                try
                {
                    LogMessageToEventLog(messageToConsole,System.Diagnostics.EventLogEntryType.Error);
                }
                catch (Exception)
                {
                    // The event log may be unavailable; the console output above remains.
                }
            }
        }

        private static void LogMessageToConsole(string? message)
        {
            _consoleManager?.WriteLine(message!,true);
        }

        private static void LogMessageToEventLog(string? message, System.Diagnostics.EventLogEntryType eventLogEntryType)
        {
            // Writes to the Application log under the source Installer, and each call opens and
            // disposes its own EventLog.
            using (var eventLog = new System.Diagnostics.EventLog("Application"))
            {
                eventLog.Source = "Installer";
                eventLog.WriteEntry(message!, eventLogEntryType);
            }
        }
    }
}
