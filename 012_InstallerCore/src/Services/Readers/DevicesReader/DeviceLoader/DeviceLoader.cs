/*
 * Fills a device in two passes: first the shared base loader for any BaseDevice, then the one
 * ILoader whose LoaderTarget equals the device's SetupClassType. With no matching loader, only the
 * base pass runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader;

public class DeviceLoader : IDeviceLoader
{
	private readonly IEnumerable<ILoader> _loaders;
	private readonly IBaseDeviceLoader _baseDeviceLoader;

	public DeviceLoader(IEnumerable<ILoader> loaders,
		IBaseDeviceLoader baseDeviceLoader)
	{
		_loaders = loaders;
		_baseDeviceLoader = baseDeviceLoader;
	}

	public void Load(IDevice device)
	{
		try
		{
			if (device is BaseDevice bd) _baseDeviceLoader.Load(bd);
			// SingleOrDefault throws if two loaders share a target, so each setup class may have
			// at most one loader.
			var loader = _loaders.SingleOrDefault(l => l.LoaderTarget == device.SetupClassType);
			loader?.Load(device);
		}
		catch (Exception exception)
		{
			Logger.Exception(exception, $"Something went wrong while loading device.");
			// Rethrown after logging, so DeviceFactory catches it and returns null.
			throw;
		}
	}
}
