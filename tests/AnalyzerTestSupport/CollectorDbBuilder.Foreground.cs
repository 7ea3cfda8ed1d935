/*
 * The foreground-window, user-idle and mouse-cursor rows that AnalyzerHelper and IconState read
 * (009 RensaVo, 020 boundness), with the inputs of CollectorInputs.
 */
using System;
using Intel.SUR.Common;

namespace AnalyzerTestSupport
{
    public partial class CollectorDbBuilder
    {
        /// <summary>A foreground-window change: the application, its window and the desktop and display sizes in pixels.</summary>
        public CollectorDbBuilder AddForegroundWindow(int sessionId, DateTime localTime, string execName, long pid,
                                                      long windowWidth = 0, long windowHeight = 0, long desktopPixels = 0, long displayPixels = 0)
        {
            return AddCollectorInput(sessionId, CollectorInputs.ForegroundExecName, localTime, execName)
                .AddCollectorInput(sessionId, CollectorInputs.ForegroundPid, localTime, pid)
                .AddCollectorInput(sessionId, CollectorInputs.ForegroundWindowWidth, localTime, windowWidth)
                .AddCollectorInput(sessionId, CollectorInputs.ForegroundWindowHeight, localTime, windowHeight)
                .AddCollectorInput(sessionId, CollectorInputs.ForegroundDesktopSurface, localTime, desktopPixels)
                .AddCollectorInput(sessionId, CollectorInputs.ForegroundDisplaySize, localTime, displayPixels);
        }

        /// <summary>The user was idle from idleStart for the given time (written when the user comes back).</summary>
        public CollectorDbBuilder AddUserIdle(int sessionId, DateTime idleStart, TimeSpan idle)
        {
            return AddCollectorInput(sessionId, CollectorInputs.UserIdleTime, idleStart + idle, (long)idle.TotalMilliseconds);
        }

        public CollectorDbBuilder AddCursorState(int sessionId, DateTime localTime, IconStates state)
        {
            return AddCollectorInput(sessionId, CollectorInputs.MouseCursorState, localTime, state.ToString());
        }
    }
}
