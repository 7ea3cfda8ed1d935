using System.Diagnostics;

namespace Installer.Core.WindowsApi.DbghelpApi;

/// <summary>
/// Writes memory dumps of processes.
/// </summary>
public interface IDbhelpApi
{
    /// <summary>Writes a dump of the process to the file; true when it was written.</summary>
    bool CollectMiniDump(Process process, string dumpFileFullName, MINIDUMP_TYPE dumpType);
}
