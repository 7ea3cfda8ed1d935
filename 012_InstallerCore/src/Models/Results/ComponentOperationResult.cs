/*
 * Adds an optional installation exit code to the general result, null until set.
 */
namespace Installer.Core.Models.Results;

public class ComponentOperationResult : GeneralResult
{
    public int? InstallationExitCode { get; set; }
}
