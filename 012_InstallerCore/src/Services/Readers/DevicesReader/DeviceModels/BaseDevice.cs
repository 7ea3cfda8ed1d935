/*
 * Holds the state every device model shares: the DeviceInfo the loaders read from, driver and
 * identity strings, hardware IDs, a problem code and extended configuration entries.
 */
using System;
using System.Collections.Generic;
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.IdentifierTypes;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader.Loaders;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceModels;

public class BaseDevice
{
	/// <summary>
	/// Protected, so only subclasses can create instances.
	/// </summary>
	protected BaseDevice()
	{
	}

	/// <summary>
	/// Declared non-null but stays unset until DeviceFactory assigns it right after construction.
	/// </summary>
	public DeviceInfo DeviceInfo { get; set; } = null!;

	public Guid ClassGuid { get; set; }
	public string? DeviceInstancePath { get; set; }
	public string? DeviceDriverInfPath { get; set; }
	public string? DriverKey { get; set; }
	public string? DisplayName { get; set; }
	public string? Manufacturer { get; set; }
	public string? Version { get; set; }
	public string? DriverStoreLocationPath { get; set; }

	/// <summary>
	/// Starts as an empty list, so code reading it needs no null check.
	/// </summary>
	public IList<IIdentifier> HardwareIds { get; set; } = new List<IIdentifier>();

	public int? DeviceProblemCode { get; set; }

	public IList<ExtendedConfigurationEntry> ExtendedConfigurationIds { get; set; } =
		new List<ExtendedConfigurationEntry>();
}
