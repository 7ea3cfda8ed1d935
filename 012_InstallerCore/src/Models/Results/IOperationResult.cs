/*
 * An operation's outcome: its log message, its result level and whether it needs a reboot.
 */
using Installer.Core.Models.Enums;

namespace Installer.Core.Models.Results;

public interface IOperationResult
{
    string ResultLogMessage { get; set; }
    OperationResult OperationResult { get; set; }
    RebootType Reboot { get; set; }
}
