/*
 * Wraps starting a process, waiting for it to exit within a timeout, and reading its standard
 * error and standard output to the end.
 */
using System.Diagnostics;
namespace Installer.Core.Services.GeneralHelpers.SystemHelpers;

public interface IProcessWrappers
{
    Process StartProcess(ProcessStartInfo processStartInfo);
    bool WaitForExit(Process process, TimeSpan timeout);
    string ReadStandardErrorToEnd(Process process);
    string ReadStandardOutputToEnd(Process process);
}
