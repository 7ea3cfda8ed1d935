/*
 * Holds the recorded operation times and logs them, reporting the outcome as a bool.
 */
namespace Installer.Core.Services.InstallationHelpers.PerformanceMeasurer;

public interface IPerformanceMeasurer
{
    ICollection<OperationTime> OperationsTimes { get; }
    bool LogTimes();
}
