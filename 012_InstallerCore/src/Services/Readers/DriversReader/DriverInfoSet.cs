/*
 * Lists drivers through SetupAPI in one of two ways: every class driver in a device information
 * set that includes Driver Store drivers, or the compatible drivers of a single device. Both
 * methods build the driver list, walk it by index until enumeration fails, and read each entry's
 * detail in two calls: the first with no buffer to learn the size, the second into an unmanaged
 * buffer of that size. An entry whose detail can't be read is logged and skipped. An outer failure
 * is logged and gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi;
using Installer.Core.Utilities.Logging;
using PInvoke;
using static Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceManagerApi.DevicePropertyNameKeys;
using static PInvoke.SetupApi;

namespace Installer.Core.Services.Readers.DriversReader;

public class DriverInfoSet
{
	public unsafe ICollection<DriverInfoDetailData> CollectDriversFromDriverStore()
	{
		try
		{
			// The set is disposed when the method exits, after every detail read that uses its
			// handle.
			using var deviceInfoSet = new DeviceInfoSet(includeDriverStoreDrivers: true);
			var drivers = new List<DriverInfoDetailData>();
			SetupDiBuildDriverInfoList(deviceInfoSet.Handle, null, DriverType.SPDIT_CLASSDRIVER);
			var isDriverInfoListElementPresent = true;
			var driverInfoListElementNumber = 0U;
			// The loop ends only when SetupDiEnumDriverInfo returns false. The detail step sets
			// the flag again, and its catch forces the flag back to true, so a failed entry
			// doesn't stop the walk.
			while (isDriverInfoListElementPresent)
			{
				var driverInfoData = SP_DRVINFO_DATA.Create();
				isDriverInfoListElementPresent =
					SetupDiEnumDriverInfo(deviceInfoSet.Handle, null, DriverType.SPDIT_CLASSDRIVER,
						driverInfoListElementNumber, ref driverInfoData);
				driverInfoListElementNumber++;
				if (isDriverInfoListElementPresent == false)
				{
					try
					{
						// ERROR_NO_MORE_ITEMS means the list is used up and is not logged; other
						// codes are logged. Either way the continue ends the loop, because the
						// flag is false.
						SkipErrorIfNoMoreItems();
					}
					catch (Exception e)
					{
						Logger.Exception(e, "Something went wrong during enumerating driver list");
					}

					continue;
				}

				var dd = new DriverInfoData(deviceInfoSet, driverInfoData);
				var detailData = SP_DRVINFO_DETAIL_DATA.Create();
				IntPtr buffer = default;
				// This sizing call is expected to fail with ERROR_INSUFFICIENT_BUFFER while
				// reporting requiredSize; the second call overwrites its result.
				isDriverInfoListElementPresent = SetupDiGetDriverInfoDetail(deviceInfoSet.Handle, null, &driverInfoData,
					null, 0, out var requiredSize);
				try
				{
					SkipErrorIfInsufficientBuffer();
					buffer = Marshal.AllocHGlobal(requiredSize);
					// Copies the newly created structure to the start of the buffer so its header
					// fields are in place before the API fills the rest.
					Marshal.StructureToPtr(detailData, buffer, false);
					var buffPtr = (byte*)buffer.ToPointer();

					isDriverInfoListElementPresent = SetupDiGetDriverInfoDetail(deviceInfoSet.Handle, null,
						&driverInfoData, buffPtr, requiredSize, out _);
					if (isDriverInfoListElementPresent is false)
						throw new Win32Exception(Marshal.GetLastWin32Error());
					detailData = (SP_DRVINFO_DETAIL_DATA)Marshal.PtrToStructure(buffer, typeof(SP_DRVINFO_DETAIL_DATA))!;
					var driverInfoDetailData = new DriverInfoDetailData(dd, detailData);
					drivers.Add(driverInfoDetailData);
				}
				catch (Exception e)
				{
					Logger.Exception(e, "Something went wrong while reading driver details");
					isDriverInfoListElementPresent = true;
				}
				finally
				{
					// buffer stays zero when the allocation was never reached, and freeing a zero
					// pointer does nothing.
					Marshal.FreeHGlobal(buffer);
				}
			}

			return drivers;
		}
		catch (Exception e)
		{
			Logger.Exception(e, "Something went wrong while collecting drivers from Driver Store");
		}

		return new List<DriverInfoDetailData>();
	}

	public unsafe ICollection<DriverInfoDetailData> CollectDriversFromDriverStoreForDevice(DeviceInfo deviceInfo)
	{
		try
		{
			var drivers = new List<DriverInfoDetailData>();
			var isDriverInfoListElementPresent = true;
			var driverInfoListElementNumber = 0U;
			// For a single device, only compatible drivers are listed; if building that list
			// fails, the error is logged and an empty list is returned.
			if (SetupDiBuildDriverInfoList(deviceInfo.DeviceInfoSet.Handle, deviceInfo.DeviceInfoData,
				    DriverType.SPDIT_COMPATDRIVER))
			{
				while (isDriverInfoListElementPresent)
				{
					var driverInfoData = SP_DRVINFO_DATA.Create();
					isDriverInfoListElementPresent = SetupDiEnumDriverInfo(deviceInfo.DeviceInfoSet.Handle,
						deviceInfo.DeviceInfoData, DriverType.SPDIT_COMPATDRIVER, driverInfoListElementNumber,
						ref driverInfoData);
					driverInfoListElementNumber++;
					if (isDriverInfoListElementPresent == false)
					{
						try
						{
							SkipErrorIfNoMoreItems();
						}
						catch (Exception e)
						{
							Logger.Exception(e, "Something went wrong during enumerating driver list");
						}

						continue;
					}

					var dd = new DriverInfoData(deviceInfo.DeviceInfoSet, driverInfoData);
					var driverInfoDetailData = SP_DRVINFO_DETAIL_DATA.Create();
					IntPtr buffer = default;
					// Copied to a local so its address can be passed to both detail calls.
					var deviceData = deviceInfo.DeviceInfoData;
					isDriverInfoListElementPresent = SetupDiGetDriverInfoDetail(deviceInfo.DeviceInfoSet.Handle,
						&deviceData,
						&driverInfoData, null, 0, out var requiredSize);
					try
					{
						SkipErrorIfInsufficientBuffer();
						buffer = Marshal.AllocHGlobal(requiredSize);
						Marshal.StructureToPtr(driverInfoDetailData, buffer, false);
						var buffPtr = (byte*)buffer.ToPointer();

						isDriverInfoListElementPresent = SetupDiGetDriverInfoDetail(deviceInfo.DeviceInfoSet.Handle,
							&deviceData,
							&driverInfoData, buffPtr, requiredSize, out _);
						if (isDriverInfoListElementPresent is false)
							throw new Win32Exception(Marshal.GetLastWin32Error());
						driverInfoDetailData =
							(SP_DRVINFO_DETAIL_DATA)Marshal.PtrToStructure(buffer, typeof(SP_DRVINFO_DETAIL_DATA))!;
						var driver = new DriverInfoDetailData(dd, driverInfoDetailData);
						drivers.Add(driver);
					}
					catch (Exception e)
					{
						Logger.Exception(e, "Something went wrong while reading driver details");
						isDriverInfoListElementPresent = true;
					}
					finally
					{
						Marshal.FreeHGlobal(buffer);
					}
				}
			}
			else
			{
				Logger.Exception(new Win32Exception(Marshal.GetLastWin32Error()),
					"Something went wrong while creating DeviceInfo.");
			}

			return drivers;
		}
		catch (Exception e)
		{
			Logger.Exception(e, "Something went wrong while collecting drivers from Driver Store");
		}

		return new List<DriverInfoDetailData>();
	}

	private static void SkipErrorIfNoMoreItems()
	{
		var errorCode = Marshal.GetLastWin32Error();
		// A last error of zero counts as success.
		if (errorCode == 0) return;
		var exception = new Win32Exception(errorCode);
		// Every other code is thrown to the caller's catch.
		if (errorCode is not ERROR_NO_MORE_ITEMS) throw exception;
	}

	private static void SkipErrorIfInsufficientBuffer()
	{
		var errorCode = Marshal.GetLastWin32Error();
		if (errorCode == 0) return;
		var exception = new Win32Exception(errorCode);
		// Only an insufficient-buffer error is expected from the sizing call; any other code is
		// thrown, and the entry is skipped.
		if (errorCode is not ERROR_INSUFFICIENT_BUFFER) throw exception;
	}
}
