/*
 * Works out how the current process was launched by walking up its ancestor processes and mapping
 * a process name to a StartUpType. A cmd or powershell ancestor anywhere in the chain decides
 * first. Otherwise the direct parent decides, or the grandparent when the parent has the current
 * process's own name. A completed lookup is cached, but a failed one is not.
 */
using System;
using System.Diagnostics;
using Installer.Core.Extensions;
using Installer.Core.Models.Enums;

namespace Installer.Core.Services.AppStartupDefiner
{
    public class AppStartupTypeDefiner: IAppStartupTypeDefiner
    {
        private const string CommandLineConsoleProcessName = "cmd";
        private const string PowershellProcessName = "powershell";
        
        private StartUpType? _startUpMode;
        public StartUpType StartUpMode
        {
            get
            {
                if (_startUpMode.HasValue)
                    return _startUpMode.Value;
                
                try
                {
                    using var currentProcess = Process.GetCurrentProcess();
                    
                    using var consoleProcess = FindConsoleProcessInTree(currentProcess);
                    if (consoleProcess != null)
                        return _startUpMode ??= ConvertToStartUpModeType(consoleProcess.ProcessName);
                    
                    using var parentProcess = currentProcess.Parent();
                    var parentProcessName = parentProcess?.ProcessName; 
                    // A parent with the same name as this process counts as a bootstrapper, so the
                    // grandparent is used. For example, installer started by installer started by
                    // explorer gives WindowsExplorer.
                    if (IsBootstrapper(parentProcessName))
                    {
                        using var parentOfParentProcess = parentProcess?.Parent();
                        var parentOfParentProcessName = parentOfParentProcess?.ProcessName;
                        _startUpMode =  parentOfParentProcessName == null
                            ? StartUpType.Undefined 
                            : ConvertToStartUpModeType(parentOfParentProcessName);

                    }
                    else
                    {
                        _startUpMode = parentProcessName == null
                            ? StartUpType.Undefined 
                            : ConvertToStartUpModeType(parentProcessName);
                    }
                    return _startUpMode.Value;
                }
                catch (Exception)
                {
                    // This fallback is not stored, so the next read tries the lookup again.
                    return StartUpType.Undefined;
                }
            }
        }

        public bool IsBootstrapper()
        {
            using var currentProcess = Process.GetCurrentProcess();
            using var parentProcess = currentProcess.Parent();
            return IsBootstrapper(parentProcess?.ProcessName);
        }

        /// <summary>
        /// Climbs parent links recursively, starting with the process passed in, and returns the
        /// first one whose lowercased name contains cmd or powershell, or null. Parents passed over
        /// are disposed, and the caller owns the returned process.
        /// </summary>
        public Process FindConsoleProcessInTree(Process currentProcess)
        {
            if (currentProcess.ProcessName.ToLower().Contains(CommandLineConsoleProcessName)
                || currentProcess.ProcessName.ToLower().Contains(PowershellProcessName))
                return currentProcess;
            
            var parentProcess = currentProcess.Parent();
            if (parentProcess != null)
            {
                var consoleProcess = FindConsoleProcessInTree(parentProcess);
                if (consoleProcess != parentProcess)
                    parentProcess.Dispose();
                return consoleProcess;
            }
            
            return null;
        }

        /// <summary>
        /// This is an exact, case-sensitive match, so a name that only contains cmd or powershell
        /// maps to Undefined.
        /// </summary>
        private static StartUpType ConvertToStartUpModeType(string processName) => processName switch
        {
            "devenv" => StartUpType.DebugVisualStudio,
            
            "explorer" => StartUpType.WindowsExplorer,
            
            CommandLineConsoleProcessName => StartUpType.CommandLinePrompt,
            
            PowershellProcessName => StartUpType.WindowsPowerShell,
            
            _ => StartUpType.Undefined
        };
        
        /// <summary>
        /// A null name, as when there is no parent, counts as not a bootstrapper.
        /// </summary>
        private static bool IsBootstrapper(string processName)
        {
            using var currentProcess = Process.GetCurrentProcess();
            return processName?.Equals(currentProcess.ProcessName) ?? false;
        }
    }
}
