/*
 * Adds a Win32Exception holding a Windows API return code to the general result.
 */
using System.ComponentModel;

namespace Installer.Core.Models.Results;

public class DriverResult : GeneralResult
{
    public Win32Exception WinApiReturnCode { get; set; }
}
