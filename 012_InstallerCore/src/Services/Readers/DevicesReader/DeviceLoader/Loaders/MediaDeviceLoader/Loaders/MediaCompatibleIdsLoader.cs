/*
 * Reads a media device's compatible-ID strings through the device property getter and stores them
 * as identifiers built by the string converter, each tagged IdentifierType.Unknown.
 */
using System;
using Installer.Core.Models.Enums;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DevicePropertyLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.StringToIdentifierConverter;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.MediaDeviceLoader.Loaders;

public class MediaCompatibleIdsLoader : IMediaLoader
{
	private readonly IDevicePropertyGetter _devicePropertyGetter;
	private readonly IStringToIdentifierConverter _stringToIdentifierConverter;

	public MediaCompatibleIdsLoader(IDevicePropertyGetter devicePropertyGetter,
		IStringToIdentifierConverter stringToIdentifierConverter)
	{
		_devicePropertyGetter = devicePropertyGetter;
		_stringToIdentifierConverter = stringToIdentifierConverter;
	}

	public void Load(MediaDevice mediaDevice)
	{
		if (mediaDevice == null) throw new ArgumentNullException(nameof(mediaDevice));
		var compatibleIds =
			_devicePropertyGetter.TryGetProperty<System.Collections.Generic.IEnumerable<string>?>(
				DevicePropertiesRepository.DeviceCompatibleIds, mediaDevice.DeviceInfo);
		// When the property can't be read, the device keeps its current CompatibleIds, which start
		// as an empty list.
		if (compatibleIds == null) return;
		// Assigning replaces the whole list rather than adding to it.
		mediaDevice.CompatibleIds = _stringToIdentifierConverter.Convert(compatibleIds, IdentifierType.Unknown);
	}
}
