/*
 * Device model built for the System setup class, adding nothing to the base.
 */
using Installer.Core.Models.Enums;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceModels;

public class SystemDevice : BaseDevice, IDevice
{
	public DeviceSetupClassType SetupClassType => DeviceSetupClassType.System;
}
