/*
 * Collects memory dumps of the given MINIDUMP_TYPE for a process chosen by name, by Process
 * object, or the current process, and reports each outcome as a bool.
 */
using System.Diagnostics;
using Installer.Core.WindowsApi.DbghelpApi;

namespace Installer.Core.Services.Collectors.MemoryDumpCollector;

public interface IMemoryDumpCollector
{
    bool CollectMemoryDump(string processName, MINIDUMP_TYPE dumpType);
    bool CollectMemoryDump(Process process, MINIDUMP_TYPE dumpType);
    bool CollectMemoryDumpForCurrentProcess(MINIDUMP_TYPE dumpType);
}
