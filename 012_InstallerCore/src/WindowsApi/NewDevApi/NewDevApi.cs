/*
 * Adds or removes driver packages and installs, uninstalls or rolls back the driver of a single
 * device through newdev, turning each outcome into a DriverResult. Every public method follows the
 * same path: call the native function with no owner window, read the reboot flag that call sets,
 * log a failure as a Win32Exception built from the last error, and pass OperationResult with
 * Reboot or NoReboot to ResultHelpers.GetDriverResult. Device methods pass the raw
 * device-information-set handle taken from a DeviceInfo. Exception handling differs per method, so
 * callers meet different failure modes.
 */
namespace Installer.Core.WindowsApi.NewDevApi
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using Installer.Core.Models.Enums;
    using Installer.Core.Models.Results;
    using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;
    using Installer.Core.Services.Readers.DriversReader;
    using Installer.Core.Utilities;
    using Installer.Core.Utilities.Logging;
    using PInvoke;

    /// <summary>
    /// Device installation API.
    /// </summary>
    public static class NewDevApi
    {
        /// <summary>
        /// Flags that can be specified for <c ref="InstallDriver"/>.
        /// </summary>
        [Flags]
        public enum DiInstallDriverFlags : UInt32
        {
            /// <summary>
            /// Indicates don't force any .inf file, use .inf file you want.
            /// </summary>
            DIIRFLAG_DEFAULT = 0x00000000,

            /// <summary>
            /// Specifies that all of the INF's files have been copied to the %SystemRoot%\System32\DriverStore\FileRepository\*.inf_Directory by the caller; the caller informs the system that the DIIRFLAG_FORCE_INF flag can be referred to as an administrator that driver files are deleted, not to replace the .inf file of the original driver later.
            /// </summary>
            DIIRFLAG_INF_ALREADY_COPIED = 0x00000001,

            /// <summary>
            /// Not all installations that you can select to select the .inf trains containing source and target operating systems with the same platform, instead of the target operating system in accordance with <c ref="NewDevApi.InstallDriver"/> are supported. Specifying this flag determines whether the suitable .inf training. However, this flag only applies to drivers that are not marked as <c ref="DIIRFLAG_FORCE_INF"/> flag that are signed.
            /// </summary>
            DIIRFLAG_FORCE_INF = 0x00000002,

            /// <summary>
            /// If this flag is not specified, <c ref="InstallDriver"/> only bind drivers to physical PnP devices. If this flag is specified, <c ref="InstallDriver"/> binds the appropriate software driver to logical devices that are not installed in the PnP devices. Logical devices have names like ROOT\LEGACY_XXXX\0000. Typically, only system engineers will specify this flag.
            /// </summary>
            DIIRFLAG_HW_USING_THE_INF = 0x00000004,

            /// <summary>
            /// Driver sequential-download (without restart), the provision for display driver written.
            /// </summary>
            DIIRFLAG_HOTPATCH = 0x00000008,

            /// <summary>
            /// Do not save the original INF device drivers.
            /// </summary>
            DIIRFLAG_NOBACKUP = 0x00000010,

            /// <summary>
            /// Combination of the force and hot patch flags.
            /// </summary>
            DIIRFLAG_BITS = DIIRFLAG_FORCE_INF | DIIRFLAG_HOTPATCH, // 0x0000000A

            /// <summary>
            /// Combination of all the flags, including the ones meant for system use only.
            /// </summary>
            DIIRFLAG_SYSTEM_BITS = DIIRFLAG_BITS | DIIRFLAG_INF_ALREADY_COPIED | DIIRFLAG_HW_USING_THE_INF | DIIRFLAG_NOBACKUP, // 0x0000001F
        }

        /// <summary>
        /// Flags that can be specified for <c ref="DiInstallDevice"/>.
        /// </summary>
        [Flags]
        public enum DiInstallDeviceFlags : UInt32
        {
            /// <summary>
            /// If <c ref="DiInstallDevice"/> cannot select a suitable driver for the device, the system restarts the tool to search for drivers.
            /// </summary>
            DIIDFLAG_SHOWSEARCHUI = 0x00000001,

            /// <summary>
            /// After selecting the driver, DiInstallDevice will automatically install and start the service for you. Using this flag does not automatically perform this operation, the caller must <c ref="DiInstallDevice"/> returns successfully after make will not be provided those DIF_INSTALLDEVICE or DIF_NEWDEVICEWIZARD_FINISHINSTALL type of operation should have installed NewDev File.
            /// </summary>
            DIIDFLAG_NOFINISHINSTALLUI = 0x00000002,

            /// <summary>
            /// If <c ref="DiInstallDevice"/> cannot find a suitable driver for the device, the system can through its own experience to install a null system driver. Not all types of devices support this flag.
            /// </summary>
            DIIDFLAG_INSTALLNULLDRIVER = 0x00000004,

            /// <summary>
            /// If the system does not specify this flag, in <c ref="DiInstallDevice"/> only copy device driver INF file. <c ref="DiInstallDevice"/> from specified directory Agent to copy the remaining files specified in the INF file
            /// </summary>
            DIIDFLAG_INSTALLCOPYINFDRIVERS = 0x00000008,
        }

        /// <summary>
        /// Update Driver For Plug And Play Devices flags.
        /// </summary>
        [Flags]
        public enum UpdateDriverForPlugAndPlayDevicesFlags : UInt32
        {
            /// <summary>
            /// Forces the function.
            /// </summary>
            INSTALLFLAG_FORCE = 0x00000001,

            /// <summary>
            /// Readonly.
            /// </summary>
            INSTALLFLAG_READONLY = 0x00000002,

            /// <summary>
            /// Non interactive.
            /// </summary>
            INSTALLFLAG_NONINTERACTIVE = 0x00000004,

            /// <summary>
            /// All INSTALLFLAG_FORCE | INSTALLFLAG_READONLY | INSTALLFLAG_NONINTERACTIVE .
            /// </summary>
            INSTALLFLAG_BITS = INSTALLFLAG_FORCE | INSTALLFLAG_READONLY | INSTALLFLAG_NONINTERACTIVE, // 0x00000007
        }

        /// <summary>
        /// Flags that can be specified for <c ref="Rollback"/>.
        /// </summary>
        [Flags]
        public enum DiRollbackDriverFlags : UInt32
        {
            /// <summary>
            /// No UI.
            /// </summary>
            ROLLBACK_FLAG_NO_UI = 0x00000001,
        }

        /// <summary>
        /// Installs a driver package in the driver store and on matching devices.
        /// </summary>
        [DllImport("newdev.dll", SetLastError = true)]
        private static extern Boolean DiInstallDriverW(
            IntPtr hwndParent,
            [MarshalAs(UnmanagedType.LPWStr)] String fullInfPath,
            DiInstallDriverFlags flags,
            ref Boolean needReboot);

        /// <summary>
        /// Uninstalls a driver package from the driver store.
        /// </summary>
        [DllImport("newdev.dll", SetLastError = true)]
        private static extern Boolean DiUninstallDriverW(
            IntPtr hwndParent,
            [MarshalAs(UnmanagedType.LPWStr)] String infPath,
            UInt32 flags,
            ref Boolean needReboot);

        /// <summary>
        /// Rolls a device back to its previous driver.
        /// </summary>
        [DllImport("newdev.dll", SetLastError = true)]
        private static extern Boolean DiRollbackDriver(
            IntPtr deviceInfoSet,
            PInvoke.SetupApi.SP_DEVINFO_DATA deviceInfoData,
            IntPtr hwndParent,
            DiRollbackDriverFlags flags,
            ref Boolean needReboot);

        /// <summary>
        /// Installs a driver on the given device.
        /// </summary>
        [DllImport("newdev.dll", SetLastError = true)]
        private static extern Boolean DiInstallDevice(
            IntPtr hwndParent,
            IntPtr deviceInfoSet,
            PInvoke.SetupApi.SP_DEVINFO_DATA deviceInfoData,
            PInvoke.SetupApi.SP_DRVINFO_DATA driverInfoData,
            DiInstallDeviceFlags flags,
            ref Boolean needReboot);

        /// <summary>
        /// Removes the given device from the system.
        /// </summary>
        [DllImport("newdev.dll", SetLastError = true)]
        private static extern Boolean DiUninstallDevice(
            IntPtr hwndParent,
            IntPtr deviceInfoSet,
            PInvoke.SetupApi.SP_DEVINFO_DATA deviceInfoData,
            UInt32 flags,
            ref Boolean needReboot);

        /// <summary>
        /// Installs the device.
        /// </summary>
        /// <remarks><c ref="InstallDriver"/>When the first one was installed or updated drivers, the driver package registered to the system driver store.In the .inf file will be the default section <c ref="LogInstall"/>Section of those "Log Records" journal tag of the operation, while after <c ref="InstallDriver"/> usually check the log for tag instances reboot records. Checked driver original .inf file is copied to <c ref="%SystemRoot%\INF"/> directory, which once installed by replacing .inf file, so you can not let the new driver package. If you specify the DIIRFLAG_FORCE_INF, <c ref="InstallDriver"/>original driver will not be replaced.If you are from Media Center Edition microsoft only driver directory to install Media Center Edition driver, You can use <c ref="%SystemRoot%\INF"/> directory (this directory is more than a directory point), placed .pnf or .inf files, .pnf files are undergoing the .inf file indexed files. If the system finds a registration file in .inf can be test, it will replace the original driver.Device names subject to <c ref="%SystemRoot%\INF\Nt[Architecture].inf"/> file list, where Architecture with target operating system platform related, x86 is 86, amd64 x64, and arm ARM. This file names seem to be random names, which may actually Nt [name] .inf,  But is not used in [name] in another. <c ref="InstallDriver"/>in 64-bit driver installation Windows Vista, if a previous version of the Windows Store, 64-bit platforms driver initially, the original driver first classify the initial, but will be placed in the directory %SystemRoot%\System32\DriverStore\Temp, for in front of the above But .inf files after installation will be backed up first.DIIRFLAG_INF_ALREADY_COPIED mandatory driver file copy to the specific directory.If your driver will be installed in the <c ref="%SystemRoot%\System32\DriverStore\FileRepository\??.inf_??????"/> directory, you must sign it. In addition, if you are installing lower-level class filter driver, the catalog signature must have been <c ref="CatalogFile.NTx86"/>, <c ref="CatalogFile.NTia64"/>, The above or <c ref="CatalogFile.NTamd64"/> attributes. If not, a failure error code ERROR_SET_SYSTEM_RESTORE_POINT. Also in the .inf file and lower-level class filter driver to an article CatalogFile.NTx86 CatalogFile = [memory manager string name and digital signature], please refer to Microsoft KB932596 article for details.</remarks>
        /// <param name="fullInfPath">
        /// Path to the INF file to be installed.
        /// </param>
        /// <param name="doNotForceInf">
        /// Use or not use .inf file you want. Using of this flag not is recommended for beginner.
        /// When true and microsoft teaches .inf file from the source and the target operating systems have the same platform architecture to support instead of trying to find the driver you want to install, otherwise will try to find the driver originally you want to install the driver. Note that this flag does not specify the platform architecture (x86, ARM or x64).
        /// </param>
        /// <returns>
        /// Method returns instance of DriverResult.
        /// </returns>
        public static DriverResult InstallDriver(String fullInfPath, Boolean doNotForceInf)
        {
            // Starts false because the native call sets it only when a restart is needed; it is
            // read on both the failure and the success path.
            Boolean rebootNeeded = false;
            RebootType reboot;
            // doNotForceInf true sends no flags and false sends the force flag, so the inverted
            // parameter name matters when changing callers.
            DiInstallDriverFlags flags = doNotForceInf ? DiInstallDriverFlags.DIIRFLAG_DEFAULT : DiInstallDriverFlags.DIIRFLAG_FORCE_INF;

            // IntPtr.Zero means no owner window. No try block surrounds this call, so a missing
            // library or export reaches the caller as an exception.
            if (!DiInstallDriverW(
                IntPtr.Zero,
                fullInfPath,
                flags,
                ref rebootNeeded))
            {
                // Built from the last error straight after the call, then logged and handed to the
                // result, so callers receive the native error code.
                Win32Exception exception = new Win32Exception(Marshal.GetLastWin32Error());
                Logger.Exception(exception);

                // The reboot flag is honored even on failure, since the call may still have left
                // the system needing a restart.
                reboot = rebootNeeded ? RebootType.Reboot : RebootType.NoReboot;

                // FatalFailure is the only failure status these wrappers produce, whatever the
                // native error; the Win32Exception carries the detail.
                return ResultHelpers.GetDriverResult(OperationResult.FatalFailure, reboot, exception);
            }

            // The reboot warning is logged only on the success path; the failure path reports the
            // flag in the result alone.
            LogIfRebootIsNeeded(rebootNeeded);

            // Maps the native flag to RebootType: true gives Reboot, false gives NoReboot.
            reboot = rebootNeeded ? RebootType.Reboot : RebootType.NoReboot;

            // The success result carries no exception and a fixed message.
            return ResultHelpers.GetDriverResult(OperationResult.Success, reboot, null, "Operation was successful.");
        }

        /// <summary>
        /// Uninstalls the driver package.
        /// </summary>
        /// <param name="fullInfPath">
        /// Path to the INF file to be uninstalled.
        /// </param>
        /// <returns>
        /// Method returns instance of DriverResult.
        /// </returns>
        public static DriverResult UninstallDriver(String fullInfPath)
        {
            Boolean rebootNeeded = false;
            RebootType reboot;

            // The flags argument is 0. As in InstallDriver, no try block surrounds the call, so
            // exceptions from it propagate to the caller.
            if (!DiUninstallDriverW(
                    IntPtr.Zero,
                    fullInfPath,
                    default,
                    ref rebootNeeded))
            {
                Win32Exception exception = new Win32Exception(Marshal.GetLastWin32Error());
                Logger.Exception(exception);

                // As in InstallDriver, a failed uninstall still reports Reboot if the call set the
                // flag.
                reboot = rebootNeeded ? RebootType.Reboot : RebootType.NoReboot;

                // The exception passed here carries the native error code for callers that need to
                // tell failure causes apart.
                return ResultHelpers.GetDriverResult(OperationResult.FatalFailure, reboot, exception);
            }

            LogIfRebootIsNeeded(rebootNeeded);

            reboot = rebootNeeded ? RebootType.Reboot : RebootType.NoReboot;

            return ResultHelpers.GetDriverResult(OperationResult.Success, reboot, null, "Operation was successful.");
        }

        /// <summary>
        /// Rollbacks the specified software device back to its preexisting driver.
        /// </summary>
        /// <param name="deviceInfo">
        /// The device info.
        /// </param>
        /// <returns>
        /// Method returns instance of DriverResult.
        /// </returns>
        public static DriverResult Rollback(DeviceInfo deviceInfo)
        {
            // Only Win32Exception is caught, so the ArgumentNullException for a null deviceInfo,
            // and any other exception, propagate to the caller; the final return is reached only
            // when a Win32Exception escapes the block.
            try
            {
                if (deviceInfo == null)
                {
                    throw new ArgumentNullException(nameof(deviceInfo));
                }

                Boolean rebootNeeded = false;
                RebootType reboot;

                // DangerousGetHandle passes the raw set handle without adding a reference, so the
                // caller must keep deviceInfo and its set open until the call returns. The no-UI
                // flag is always passed.
                if (!DiRollbackDriver(
                    deviceInfo.DeviceInfoSet.Handle.DangerousGetHandle(),
                    deviceInfo.DeviceInfoData,
                    IntPtr.Zero,
                    DiRollbackDriverFlags.ROLLBACK_FLAG_NO_UI,
                    ref rebootNeeded))
                {
                    // Captured before logging so the last error still belongs to DiRollbackDriver.
                    Win32Exception exception = new Win32Exception(Marshal.GetLastWin32Error());
                    Logger.Exception(exception);

                    // If rollback requires a reboot to complete, DiRollbackDriver sets *NeedReboot, but does not actually reboot the system.
                    LogIfRebootIsNeeded(rebootNeeded);

                    reboot = rebootNeeded ? RebootType.Reboot : RebootType.NoReboot;

                    // On failure a needed restart is both logged and reported, matching the
                    // success-path behavior of the other methods.
                    return ResultHelpers.GetDriverResult(OperationResult.FatalFailure, reboot, exception);
                }

                // Unlike the other methods, a successful rollback that needs a restart is reported
                // in the result but not logged as a warning.
                reboot = rebootNeeded ? RebootType.Reboot : RebootType.NoReboot;

                return ResultHelpers.GetDriverResult(OperationResult.Success, reboot, null, "Operation was successful.");
            }
            catch (Win32Exception ex)
            {
                Logger.Exception(ex);
            }

            // Reached only after a caught Win32Exception; such failures report NoReboot and put no
            // exception in the result.
            return ResultHelpers.GetDriverResult(OperationResult.FatalFailure, RebootType.NoReboot);
        }

        /// <summary>
        /// Installs a driver (or drivers) for the specified device.
        /// </summary>
        /// <remarks>
        /// Upon completion, the function selects the driver and also installs the service associated with that driver, but it does not cause the device to use the driver (that is, it does not start the service). If flags are specified in device driver INF file, the function copies files to the target directory, but it does not perform additional operations such as installing additional services or co-installers. That is, it simply installs the device driver and copies device driver files. 
        /// </remarks>
        /// <param name="deviceInfo">
        /// A pointer to a <c ref="DeviceInfo"/>structure that contains device information for the device to install.
        /// </param>
        /// <param name="driverInfoData">
        /// A pointer to a <c ref="DriverInfoData"/>structure that specifies the driver to install for the device. If NULL, DiInstallDevice searches for the best driver for the device.
        /// </param>
        /// <param name="flags">
        /// A DiInstallDeviceFlags-typed value that specifies additional flags used when installing the device.
        /// </param>        
        /// <returns>
        /// If the function succeeds, it returns <c ref="DriverResult"/> instance. Otherwise returns FATAL_FAILURE  status.
        /// </returns>
        public static DriverResult InstallDevice(DeviceInfo deviceInfo, DriverInfoData driverInfoData, DiInstallDeviceFlags flags = default)
        {
            // Every exception is caught, so a null deviceInfo or driverInfoData surfaces as a
            // logged NullReferenceException and a FatalFailure result with NoReboot instead of a
            // throw.
            try
            {
                Boolean rebootNeeded = false;
                RebootType reboot;

                // Installs the driver chosen in driverInfoData on the device in deviceInfo. The
                // set handle is taken with DangerousGetHandle, so deviceInfo must keep its set
                // alive during the call; flags default to none.
                if (!DiInstallDevice(
                        IntPtr.Zero,
                        deviceInfo.DeviceInfoSet.Handle.DangerousGetHandle(),
                        deviceInfo.DeviceInfoData,
                        driverInfoData.DriverInfoDataStruct,
                        flags,
                        ref rebootNeeded))
                {
                    // Read immediately after the call; any API call made in between could replace
                    // the thread's last error.
                    Win32Exception exception = new Win32Exception(Marshal.GetLastWin32Error());
                    Logger.Exception(exception);

                    reboot = rebootNeeded ? RebootType.Reboot : RebootType.NoReboot;

                    return ResultHelpers.GetDriverResult(OperationResult.FatalFailure, reboot, exception);
                }

                LogIfRebootIsNeeded(rebootNeeded);

                reboot = rebootNeeded ? RebootType.Reboot : RebootType.NoReboot;

                return ResultHelpers.GetDriverResult(OperationResult.Success, reboot, null, "Operation was successful.");
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            // Reached only when an exception was caught above; the reboot flag is not consulted,
            // so NoReboot is reported.
            return ResultHelpers.GetDriverResult(OperationResult.FatalFailure, RebootType.NoReboot);
        }

        /// <summary>
        /// Removes a device from the system.
        /// </summary>
        /// <param name="deviceInfo">
        /// A pointer to a <c ref="DeviceInfo"/>structure that contains device information for the device to uninstall.
        /// </param>
        /// <returns>
        /// If the function succeeds, it returns <c ref="DriverResult"/> instance. Otherwise returns FATAL_FAILURE  status.
        /// </returns>
        public static DriverResult UninstallDevice(DeviceInfo deviceInfo)
        {
            // Catches every exception, as InstallDevice does, so any failure, including a null
            // deviceInfo, becomes a FatalFailure result rather than an exception.
            try
            {
                Boolean rebootNeeded = false;
                RebootType reboot;

                // The flags argument is 0. The device named by DeviceInfoData is removed using the
                // raw set handle, which must stay open until the call returns.
                if (!DiUninstallDevice(
                        IntPtr.Zero,
                        deviceInfo.DeviceInfoSet.Handle.DangerousGetHandle(),
                        deviceInfo.DeviceInfoData,
                        default,
                        ref rebootNeeded))
                {
                    Win32Exception exception = new Win32Exception(Marshal.GetLastWin32Error());
                    Logger.Exception(exception);

                    reboot = rebootNeeded ? RebootType.Reboot : RebootType.NoReboot;

                    return ResultHelpers.GetDriverResult(OperationResult.FatalFailure, reboot, exception);
                }

                // As in InstallDevice, the warning is logged only after a successful removal.
                LogIfRebootIsNeeded(rebootNeeded);

                reboot = rebootNeeded ? RebootType.Reboot : RebootType.NoReboot;

                return ResultHelpers.GetDriverResult(OperationResult.Success, reboot, null, "Operation was successful.");
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            // Reached only after a caught exception, and always reports NoReboot, whatever the
            // native call may have set.
            return ResultHelpers.GetDriverResult(OperationResult.FatalFailure, RebootType.NoReboot);
        }

        /// <summary>
        /// Report in logs, in case of restart requirement.
        /// </summary>
        /// <param name="reboot">
        /// Reboot needed flag.
        /// </param>
        private static void LogIfRebootIsNeeded(Boolean reboot)
        {
            // Called by each operation except on the success path of Rollback; it only writes a
            // warning and never changes the returned result.
            if (reboot)
            {
                Logger.Warning("You need to reboot platform after driver operation.");
            }
        }
    }
}
