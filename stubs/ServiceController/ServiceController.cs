/*
 * Stands in for System.ServiceProcess.ServiceController (the Windows service control manager, package
 * System.ServiceProcess.ServiceController) in builds not for Windows. A service counts as installed and
 * running while a process of its name runs; otherwise reading Status throws InvalidOperationException,
 * as the real class does for a service that is not installed.
 */
using System;
using System.Diagnostics;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController : IDisposable
    {
        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status
        {
            get
            {
                var processes = Process.GetProcessesByName(ServiceName);
                foreach (var process in processes)
                {
                    process.Dispose();
                }

                if (processes.Length == 0)
                {
                    throw new InvalidOperationException($"Service {ServiceName} was not found on computer '.'.");
                }

                return ServiceControllerStatus.Running;
            }
        }

        public void Dispose()
        {
        }
    }
}
