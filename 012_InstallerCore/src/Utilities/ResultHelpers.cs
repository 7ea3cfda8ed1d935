/*
 * Builds the operation result objects used across the installer, filling each with an outcome, a
 * reboot requirement and a log message. Every parameter has a default, so a bare call yields a
 * successful, no-reboot result with an empty message. The three success properties just call these
 * builders with a fixed message.
 */
using System.ComponentModel;
using Installer.Core.Models.Enums;
using Installer.Core.Models.Results;

namespace Installer.Core.Utilities
{
    public static class ResultHelpers
    {
        /// <summary>
        /// These properties are expression-bodied, so each read creates a new instance, and
        /// changing one returned result never affects the next caller's.
        /// </summary>
        public static GeneralResult GeneralSuccessfulResult => GetGeneralResult(resultMessage: "Operation was successful.");
        public static DriverResult DriverSuccessfulResult => GetDriverResult(resultMessage: "Operation was successful.");

        public static ComponentOperationResult ComponentSuccessfulResult =>
            GetComponentOperationResult(resultMessage: "Operation was successful.");

        /// <summary>
        /// Only the driver result carries the Win32Exception, which stays null unless a caller
        /// passes one.
        /// </summary>
        public static DriverResult GetDriverResult(OperationResult operationResult = OperationResult.Success,
            RebootType reboot = RebootType.NoReboot,
            Win32Exception winApiReturnCode = null,
            string resultMessage = "")
        {
            return new DriverResult
            {
                OperationResult = operationResult,
                Reboot = reboot,
                ResultLogMessage = resultMessage,
                WinApiReturnCode = winApiReturnCode
            };
        }

        public static GeneralResult GetGeneralResult(OperationResult operationResult = OperationResult.Success,
            RebootType reboot = RebootType.NoReboot,
            string resultMessage = "")
        {
            return new GeneralResult
            {
                OperationResult = operationResult,
                Reboot = reboot,
                ResultLogMessage = resultMessage
            };
        }

        /// <summary>
        /// exitCode goes into InstallationExitCode and defaults to 0.
        /// </summary>
        public static ComponentOperationResult GetComponentOperationResult(
            OperationResult operationResult = OperationResult.Success,
            RebootType reboot = RebootType.NoReboot,
            int exitCode = 0,
            string resultMessage = "")
        {
            return new ComponentOperationResult
            {
                OperationResult = operationResult,
                Reboot = reboot,
                InstallationExitCode = exitCode,
                ResultLogMessage = resultMessage
            };
        }
    }
}
