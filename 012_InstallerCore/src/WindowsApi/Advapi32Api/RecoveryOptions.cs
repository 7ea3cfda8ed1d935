/*
 * Wraps the three structures that describe a service's failure recovery and turns their raw fields
 * into TimeSpan, bool and ServiceAction values. Each computed property reads the stored structures
 * again on every access. The action list is read by position: its first three entries become the
 * first, second and subsequent failure actions, and a missing position gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Core.WindowsApi.Advapi32Api
{
    public class RecoveryOptions
    {
        public RecoveryOptions(
            Advapi32Api.SERVICE_FAILURE_ACTIONS sc_failure_actions,
            Advapi32Api.SERVICE_FAILURE_ACTIONS_FLAG sc_failure_actions_flag,
            List<Advapi32Api.SC_ACTION> sc_actions)
        {
            SERVICE_FAILURE_ACTIONS = sc_failure_actions;
            SERVICE_FAILURE_ACTIONS_FLAG = sc_failure_actions_flag;
            SERVICE_ACTIONS = sc_actions;
        }

        public Advapi32Api.SERVICE_FAILURE_ACTIONS SERVICE_FAILURE_ACTIONS { get; }
        public Advapi32Api.SERVICE_FAILURE_ACTIONS_FLAG SERVICE_FAILURE_ACTIONS_FLAG { get; }
        public List<Advapi32Api.SC_ACTION> SERVICE_ACTIONS { get; }

        /// <summary>
        /// dwResetPeriod is taken as seconds, whereas the action delays below are taken as
        /// milliseconds.
        /// </summary>
        public TimeSpan ResetFailCountAfter => TimeSpan.FromSeconds(SERVICE_FAILURE_ACTIONS.dwResetPeriod);

        /// <summary>
        /// Uses the Delay of the first action whose Type equals RESTART; actions of any other type
        /// are skipped.
        /// </summary>
        public TimeSpan
            ResetServiceAfter => TimeSpan.FromMilliseconds(
            SERVICE_ACTIONS.FirstOrDefault(c => c.Type == (int)Advapi32Api.ActionType.RESTART).Delay);

        public bool EnableActionsForStopsWithErrors => SERVICE_FAILURE_ACTIONS_FLAG.fFailureActionsOnNonCrashFailures;
        public ServiceAction? ActionOnFirstFailure => SERVICE_ACTIONS.Count > 0 ? new ServiceAction(SERVICE_ACTIONS.FirstOrDefault()) : null;
        public ServiceAction? ActionOnSecondFailure => SERVICE_ACTIONS.Count > 1 ? new ServiceAction(SERVICE_ACTIONS.ElementAtOrDefault(1)) : null;
        public ServiceAction? ActionOnSubsequentFailures => SERVICE_ACTIONS.Count > 2 ? new ServiceAction(SERVICE_ACTIONS.ElementAtOrDefault(2)) : null;
    }
}
