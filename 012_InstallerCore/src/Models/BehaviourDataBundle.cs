/*
 * Carries one device operation's data. The device bundles and operation type are fixed at
 * construction. The driver lists and results start empty and are filled by callers.
 */
using Installer.Core.Models.Enums;
using Installer.Core.Models.Results;

namespace Installer.Core.Models;

public class BehaviourDataBundle
{
    public BehaviourDataBundle(ICollection<DeviceDataBundle> operationDeviceBundle,
        DeviceOperationType deviceOperationType)
    {
        // Only a null device collection is rejected, and the other lists default to empty so
        // callers can add to them without null checks.
        OperationDeviceBundle = operationDeviceBundle ??
                                throw new ArgumentNullException(nameof(operationDeviceBundle));
        DeviceOperationType = deviceOperationType;
    }

    public ICollection<DeviceDataBundle> OperationDeviceBundle { get; }
    public DeviceOperationType DeviceOperationType { get; }
    public ICollection<DriverDataBundle> DriversToInstall { get; set; } = [];
    public ICollection<DriverDataBundle> DriversToUninstall { get; set; } = [];
    public ICollection<IOperationResult> OperationResults { get; set; } = [];
}
