/*
 * Changes the display mode and, when the change fails, tries to put back the mode that was active
 * before. ApplyDisplaySetting reads the current mode from the reader first and applies the new one
 * through User32.SafeChangeDisplaySettings. On a non-success result it reapplies the saved mode,
 * and it logs each stage.
 */
using System;
using Installer.Core.Models;
using Installer.Core.Models.Results;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.User32Api;

namespace Installer.Core.Services.SpecialModeServices.DisplaySettingService
{
    public class DisplayResolutionSetter : IDisplayResolutionSetter
    {
        private readonly IDisplaySettingReader _displaySettingReader;

        public DisplayResolutionSetter(IDisplaySettingReader displaySettingReader)
        {
            _displaySettingReader = displaySettingReader ?? throw new ArgumentNullException(nameof(displaySettingReader));
        }

        public IOperationResult ApplyDisplaySetting(DisplaySetting setting)
        {
            try
            {
                if (setting == null)
                    throw new ArgumentNullException(nameof(setting));

                // Must be read before the change, or the rollback would restore the new mode; a
                // null here skips the rollback.
                var oldSettings = _displaySettingReader.GetActualDisplaySetting();
                Logger.Message($"Applying display setting: {setting}.");
                var result = ApplySetting(setting);
                if (result.OperationResult != Models.Enums.OperationResult.Success && oldSettings != null)
                {
                    Logger.Message("The new settings could not be applied. Recovering old...");
                    // The rollback's own result is only logged; the caller still receives the
                    // failed result of the new setting.
                    LogRecoveryResult(ApplySetting(oldSettings));
                }

                LogGeneralResult(result);

                return result;
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, "Something went wrong while applying display settings");
            }

            // Reached on any exception, including a null setting, and reports FailureButContinue
            // instead of rethrowing.
            return ResultHelpers.GetGeneralResult(Models.Enums.OperationResult.FailureButContinue, resultMessage:"Something went wrong while applying display setting");
        }

        private static void LogRecoveryResult(IOperationResult operationResult)
        {
            Logger.Message(operationResult.OperationResult == Models.Enums.OperationResult.Success
                ? "Recovering old settings has been successful."
                : "Recovering old settings has failed.");
        }

        private static void LogGeneralResult(IOperationResult operationResult)
        {
            Logger.Message(operationResult.OperationResult == Models.Enums.OperationResult.Success
                ? "Display setting change was successful."
                : "Display setting change was failed.");
        }

        /// <summary>
        /// Used for both the new mode and the rollback, so both go through the same call with all
        /// four values.
        /// </summary>
        private static IOperationResult ApplySetting(DisplaySetting setting)
        {
            return User32.SafeChangeDisplaySettings(setting.Width, setting.Height, setting.BitsPerPixel, setting.FrameRate);
        }
    }
}
