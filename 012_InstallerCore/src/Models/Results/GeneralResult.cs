/*
 * Base operation result. A new instance reports FailureButContinue with an empty message until a
 * caller changes it.
 */
using Installer.Core.Models.Enums;

namespace Installer.Core.Models.Results;

public class GeneralResult : IOperationResult
{
    public string ResultLogMessage { get; set; } = string.Empty;
    public OperationResult OperationResult { get; set; } = OperationResult.FailureButContinue;
    public RebootType Reboot { get; set; }
}
