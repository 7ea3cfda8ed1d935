/*
 * Writes timestamped log lines to the console and appends the same lines to a file. Nothing is
 * logged until SetLogFile is called with a level other than Disabled, because Enabled starts false
 * and every method returns early while it is false. Each level method prints to the console first
 * and then calls WriteToLogFile. Success, Warning and Error switch the console colour for their
 * line and then restore the colour captured during SetLogFile.
 */
using System;
using System.IO;
using System.Reflection;

namespace TELVIRIX.Common
{
    /// <summary>
    /// Provides API logging capabilities
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Indicates whether logging is enabled.
        /// </summary>
        public static bool Enabled { get; private set; }
        
        private static bool _verboseEnabled;
        private static string? _logFilePath;
        private static ConsoleColor _defaultConsoleForegroundColor;

        /// <summary>
        /// Local time in 24-hour format, recomputed on every access, so the console and file copies
        /// of one message can carry timestamps a second apart.
        /// </summary>
        private static string LogDate => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        
        internal static void SetLogFile(string logFilePath, LoggerLevel loggerLevel)
        {
            // A Disabled call only clears Enabled and leaves the path, colour and verbose flag
            // from any earlier call in place.
            if (loggerLevel == LoggerLevel.Disabled)
            {
                Enabled = false;
                return;
            }
            
            _logFilePath = logFilePath;
            // This captured colour is what the coloured levels restore, so a console colour change
            // made after initialization is overwritten by the next Success, Warning or Error line.
            _defaultConsoleForegroundColor = Console.ForegroundColor;
            _verboseEnabled = loggerLevel == LoggerLevel.Verbose;
            Enabled = true;
            WriteToLogFile(LogDate + " |Logger initialized| - " + Assembly.GetExecutingAssembly().FullName);
        }
        
        internal static void Info(string message)
        {
            // Null, empty and whitespace-only messages are dropped silently.
            if (!Enabled || string.IsNullOrWhiteSpace(message)) return;
            
            Console.WriteLine(LogDate + " |Info| " + message);
            WriteToLogFile(LogDate + " |Info| " + message);
        }
        
        internal static void Verbose(string message)
        {
            // Verbose lines need both logging enabled and the Verbose level chosen at
            // initialization.
            if (!Enabled || !_verboseEnabled || string.IsNullOrWhiteSpace(message)) return;
            
            Console.WriteLine(LogDate + " |Verbose| " + message);
            WriteToLogFile(LogDate + " |Verbose| " + message);
        }

        internal static void Success(string message)
        {
            if (!Enabled || string.IsNullOrWhiteSpace(message)) return;
            
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine(LogDate + " |Success| " + message);
            WriteToLogFile(LogDate + " |Success| " + message);
            Console.ForegroundColor = _defaultConsoleForegroundColor;
        }
        
        internal static void Warning(string message)
        {
            if (!Enabled || string.IsNullOrWhiteSpace(message)) return;
            
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine(LogDate + " |Warning| " + message);
            WriteToLogFile(LogDate + " |Warning| " + message);
            Console.ForegroundColor = _defaultConsoleForegroundColor;
        }
        
        internal static void Error(string message)
        {
            if (!Enabled || string.IsNullOrWhiteSpace(message)) return;
            
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine(LogDate + " |Error| " + message);
            WriteToLogFile(LogDate + " |Error| " + message);
            Console.ForegroundColor = _defaultConsoleForegroundColor;
        }

        private static void WriteToLogFile(string log)
        {
            if (!Enabled || _logFilePath == null) return;
            
            try
            {
                // The file is opened per line, and Append creates it if absent; with
                // FileShare.None a concurrent open fails, and the exception is swallowed, so that
                // line reaches the console but not the file.
                using (var fileStream = new FileStream(_logFilePath, FileMode.Append, FileAccess.Write, FileShare.None))
                using (var streamWriter = new StreamWriter(fileStream))
                {
                    streamWriter.WriteLine(log);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
