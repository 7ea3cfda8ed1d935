/*
 * Decides whether any supported device is of a newer generation or is a DG2 part, by reading the
 * install section name of the matching models entry in a display driver INF. The async check
 * gathers the supported devices and installer INF files itself and tries every device against
 * every display INF. The DG2 check uses only each bundle's already chosen best-matching INF. Both
 * checks return true on the first hit, and any exception is logged and turned into false.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Models;
using Installer.Core.Services.Collectors.DeviceCollector;
using Installer.Core.Services.Collectors.DriverCollector;
using Installer.Core.Services.DeviceInfFileMatcher.CompatibilityValidator;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceGenerationDeterminer;

public class DeviceGenerationDeterminer(
	IDevicesCollector devicesCollector,
	IInstallerDriverCollector installerDriverCollector,
	ICompatibilityValidationManager compatibilityValidationManager) : IDeviceGenerationDeterminer
{
	/// <summary>
	/// Checks if any supported platform is Generation 12 or newer.
	/// </summary>
	/// <returns></returns>
	public async Task<bool> IsAnyPlatformGen12OrNewerAsync()
	{
		try
		{
			// Both collector properties are awaited before the loop, so a failure in either goes
			// to the catch and the result is false.
			var devices = await devicesCollector.SupportedDevices;
			var onlyInstallerInfFiles = await installerDriverCollector.InstallerInfFiles;
			foreach (var device in devices)
			{
				// We define Platform Generation using info from Display Drivers:
				var onlyDisplayInfFiles = onlyInstallerInfFiles
					.Where(f => f is DisplayInfFile);
				foreach (var driver in onlyDisplayInfFiles)
				{
					// A null entry means this INF has no models entry for the device, so the next
					// INF is tried; otherwise a case-insensitive substring hit on any Gen12+
					// marker ends the search.
					var matchedModelsEntry = compatibilityValidationManager.MatchingModelsEntryForDevice(device, driver);
					if (matchedModelsEntry != null &&
						Constants.Gen12PlusInstallSectionNames.Any(n => matchedModelsEntry.InstallSectionName.Contains(n, StringComparison.OrdinalIgnoreCase)))
					{
						return true;
					}
				}
			}
		}
		catch (Exception e)
		{
			Logger.Exception(e, "Something went wrong while defining if platform is Gen12+");
		}
		return false;
	}

	/// <summary>
	/// A bundle counts only if it has a device and a display INF as its best match, and the matched
	/// install section name contains DG2 in any letter case; any other bundle is skipped.
	/// </summary>
	public bool IsAnyPlatformDg2(System.Collections.Generic.ICollection<DeviceDataBundle> deviceBundles)
	{
		try
		{
			foreach (var bundle in deviceBundles)
			{
				var device = bundle.Device;
				if (device == null)
				{
					continue;
				}
				
				if (bundle.BestMatchingInstallerInf is not DisplayInfFile displayInfFile)
				{
					continue;
				}

				var matchingModelsEntry = compatibilityValidationManager.MatchingModelsEntryForDevice(device, displayInfFile);
				if (matchingModelsEntry == null)
				{
					continue;
				}

				if (!matchingModelsEntry.InstallSectionName.Contains("DG2", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				
				return true;
			}
		}
		catch (Exception e)
		{
			Logger.Exception(e, "Something went wrong while defining if platform is DG2");
		}

		return false;
	}
}
