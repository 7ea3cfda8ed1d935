/*
 * advapi32 service-configuration structures that the recovery-option and service-status wrappers
 * hold (SERVICE_FAILURE_ACTIONS, SERVICE_FAILURE_ACTIONS_FLAG, SC_ACTION, SERVICE_STATUS).
 */
using System.Runtime.InteropServices;

namespace Installer.Core.WindowsApi.Advapi32Api
{
    public static class Advapi32Api
    {
        /// <summary>SC_ACTION_TYPE.</summary>
        public enum ActionType
        {
            NONE = 0,
            RESTART = 1,
            REBOOT = 2,
            RUN_COMMAND = 3,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SC_ACTION
        {
            public int Type;
            public uint Delay;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SERVICE_FAILURE_ACTIONS
        {
            public uint dwResetPeriod;
            public string lpRebootMsg;
            public string lpCommand;
            public uint cActions;
            public IntPtr lpsaActions;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SERVICE_FAILURE_ACTIONS_FLAG
        {
            [MarshalAs(UnmanagedType.Bool)]
            public bool fFailureActionsOnNonCrashFailures;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SERVICE_STATUS
        {
            public uint dwServiceType;
            public uint dwCurrentState;
            public uint dwControlsAccepted;
            public uint dwWin32ExitCode;
            public uint dwServiceSpecificExitCode;
            public uint dwCheckPoint;
            public uint dwWaitHint;
        }
    }
}
