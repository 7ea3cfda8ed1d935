namespace Installer.Core.Models.Enums;

/// <summary>
/// Outcome of an installer operation.
/// </summary>
public enum OperationResult
{
    Success,
    FailureButContinue,
    FatalFailure
}
