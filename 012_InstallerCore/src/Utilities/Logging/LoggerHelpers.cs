/*
 * Adds the start and end lines that frame a log, and inspects the call stack for frames whose type
 * is not a logger. The start line is written at most once, and later calls return silently, while
 * a second end line throws. The stack helpers chain together: GetStackFrameWithLogGetLogCaller
 * picks a frame with IsStackFrameWithNonLogger, and the name getters read that frame's method.
 */
using Installer.Core.Helpers;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Logging;

namespace Installer.Core.Utilities.Logging
{
    public static class LoggerHelpers
    {
        private static bool _logStartMessageAlreadyAdded;
        private static bool _logCompleteMessageAlreadyAdded;

        public static void AddMessageWithLoggingStart()
        {
            if (_logStartMessageAlreadyAdded)
                return;

            var date = GeneralHelpers.GetCurrentDateTime();
            Logger.Message($"Logging started on {date}");
            _logStartMessageAlreadyAdded = true;
        }

        /// <summary>
        /// Unlike the start message, a repeat here throws InvalidOperationException.
        /// </summary>
        public static void AddMessageWithLoggingEnd()
        {
            if (_logCompleteMessageAlreadyAdded)
                throw new InvalidOperationException("Message with logging complete has been already added to the log");

            var date = GeneralHelpers.GetCurrentDateTime();
            Logger.Message($"Logging completed on {date}\n");
            _logCompleteMessageAlreadyAdded = true;
        }

        public static StackFrame? GetStackFrameWithLogGetLogCaller()
        {
            // Frames run from the innermost call outwards, so the first match is the closest frame
            // that passes the filter.
            var stackFrames = new StackTrace().GetFrames().ToList();
            return stackFrames.FirstOrDefault(IsStackFrameWithNonLogger);
        }

        public static bool IsStackFrameWithNonLogger(StackFrame stackFrame)
        {
            if (stackFrame == null)
                return false;

            // A frame without a declaring type passes: IsAssignableFrom(null) is false and the
            // null name check falls to false, so the method returns true.
            var stackframeDeclaringType = stackFrame.GetMethod()?.DeclaringType;
            if (typeof(ILoggerFactory).IsAssignableFrom(stackframeDeclaringType))
                return false;

            // Any type named Logger is rejected, in any namespace and any letter case.
            return !(stackframeDeclaringType?.Name.Equals("Logger", StringComparison.OrdinalIgnoreCase) ?? false);
        }

        public static MethodBase? GetLogCallingMethod()
        {
            return GetStackFrameWithLogGetLogCaller()?.GetMethod();
        }

        public static string GetCallingMethodName()
        {
            return GetLogCallingMethod()?.Name ?? string.Empty;
        }

        public static string GetCallingClassName()
        {
            return GetLogCallingMethod()?.DeclaringType?.Name ?? string.Empty;
        }

        /// <summary>
        /// Returns the message unchanged; Logger passes every file message through it.
        /// </summary>
        public static string? GetFinalMessageForLogging(string? message)
        {
            return message;
        }
    }
}
