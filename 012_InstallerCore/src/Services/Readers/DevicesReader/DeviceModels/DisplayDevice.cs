/*
 * Device model for the Display setup class; it adds a workstation flag, a graphics device type,
 * and matching and compatible identifiers to the base data.
 */
using System.Collections.Generic;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.IdentifierTypes;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceModels;

public class DisplayDevice : BaseDevice, IDevice
{
	public bool IsWorkStationDevice { get; set; }
	public GfxDeviceType GraphicsDeviceType { get; set; }

	public IIdentifier? MatchingDeviceId { get; set; }

	public IList<IIdentifier> CompatibleIds { get; set; } = new List<IIdentifier>();

	public DeviceSetupClassType SetupClassType => DeviceSetupClassType.Display;
}
