/*
 * Exposes one SC_ACTION as a typed action and a TimeSpan delay, casting the raw Type to ActionType
 * and reading Delay as milliseconds.
 */
using System;

namespace Installer.Core.WindowsApi.Advapi32Api
{
    public class ServiceAction
    {
        public ServiceAction(Advapi32Api.SC_ACTION sC_ACTION)
        {
            SERVICE_ACTION = sC_ACTION;
        }

        public Advapi32Api.ActionType ActionType => (Advapi32Api.ActionType)SERVICE_ACTION.Type;
        public TimeSpan ActionDelay => TimeSpan.FromMilliseconds(SERVICE_ACTION.Delay);
        private Advapi32Api.SC_ACTION SERVICE_ACTION { get; set; }
    }
}
