/*
 * Tells how the installer was started, whether it runs as a bootstrapper, and finds the console
 * process in a process tree.
 */
using System.Diagnostics;
using Installer.Core.Models.Enums;

namespace Installer.Core.Services.AppStartupDefiner;

public interface IAppStartupTypeDefiner
{
    StartUpType StartUpMode { get; }
    bool IsBootstrapper();
    Process FindConsoleProcessInTree(Process currentProcess);
}
