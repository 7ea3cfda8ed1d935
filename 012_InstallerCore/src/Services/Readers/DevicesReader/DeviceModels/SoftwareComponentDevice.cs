/*
 * Device model built for the SoftwareComponent setup class, with only the base properties.
 */
using Installer.Core.Models.Enums;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceModels;

public class SoftwareComponentDevice : BaseDevice, IDevice
{
	public DeviceSetupClassType SetupClassType => DeviceSetupClassType.SoftwareComponent;
}
