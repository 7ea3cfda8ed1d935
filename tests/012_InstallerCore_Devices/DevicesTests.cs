/*
 * Feeds device descriptions, written as sections of key = value lines, into Setup and reads the
 * devices it reports. The first test checks that only the Intel display and media devices come
 * back, typed by their class, with their properties and identifier lists mapped. The second checks
 * that absent properties load as null or empty, and that a device marked Present = 0 appears only
 * in SupportedDevicesIncludingNotPresent.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Xunit;

namespace InstallerCoreDevices.Tests;

/// <summary>
/// Tests in this collection never run in parallel with each other.
/// </summary>
[Collection("setupapi devices")]
public class DevicesTests
{
    /// <summary>
    /// A trailing backslash continues HardwareIds onto the next line, giving the four ids checked
    /// below; the closing blank line separates this section from one appended after it.
    /// </summary>
    internal const string GpuDevice = $"""
        [Gpu]
        ClassGuid = {Setup.DisplayGuid}
        InstanceId = PCI\VEN_8086&DEV_9A49&SUBSYS_22128086&REV_01\3&11583659&0&10
        FriendlyName = "Intel® Iris® Xe Graphics"
        DeviceDesc = Video Controller
        Manufacturer = Intel Corporation
        DriverVersion = 31.0.101.5000
        HardwareIds = PCI\VEN_8086&DEV_9A49&SUBSYS_22128086&REV_01, PCI\VEN_8086&DEV_9A49&SUBSYS_22128086, \
                      PCI\VEN_8086&DEV_9A49&CC_030000, PCI\VEN_8086&DEV_9A49&CC_0300
        CompatibleIds = PCI\VEN_8086&DEV_9A49&REV_01, PCI\VEN_8086&DEV_9A49, PCI\VEN_8086&CC_030000, PCI\VEN_8086
        MatchingDeviceId = PCI\VEN_8086&DEV_9A49
        ProblemCode = 0

        """;

    /// <summary>
    /// The audio device has no FriendlyName or DriverVersion.
    /// </summary>
    internal const string AudioDevice = $"""
        [Audio]
        ClassGuid = {Setup.MediaGuid}
        InstanceId = INTELAUDIO\FUNC_01&VEN_8086&DEV_2812&SUBSYS_80860101&REV_1000\4&2F6E0A7D&0&0201
        DeviceDesc = Intel(R) Display Audio
        Manufacturer = Intel(R) Corporation
        HardwareIds = INTELAUDIO\FUNC_01&VEN_8086&DEV_2812&SUBSYS_80860101&REV_1000, INTELAUDIO\FUNC_01&VEN_8086&DEV_2812&SUBSYS_80860101
        CompatibleIds = INTELAUDIO\FUNC_01&VEN_8086&DEV_2812, INTELAUDIO\FUNC_01&VEN_8086

        """;

    [Fact]
    public async Task DevicesCollector_ReadsTheIntelDisplayAndMediaDevicesOfTheFile()
    {
        // OtherGpu has the display class but another manufacturer and vendor id; it is expected to
        // be left out, which gives 2 devices.
        var setup = new Setup(GpuDevice + AudioDevice + $"""
            [OtherGpu]
            ClassGuid = {Setup.DisplayGuid}
            Manufacturer = Other
            HardwareIds = PCI\VEN_10DE&DEV_1C82
            """);

        var devices = await setup.Devices.SupportedDevices;

        Assert.Equal(2, devices.Count);
        var gpu = Assert.IsType<DisplayDevice>(Assert.Single(devices, d => d is DisplayDevice));
        Assert.Equal("Intel® Iris® Xe Graphics", gpu.DisplayName);
        Assert.Equal(new Guid(Setup.DisplayGuid), gpu.ClassGuid);
        Assert.Equal(@"PCI\VEN_8086&DEV_9A49&SUBSYS_22128086&REV_01\3&11583659&0&10", gpu.DeviceInstancePath);
        Assert.Equal("Intel Corporation", gpu.Manufacturer);
        Assert.Equal("31.0.101.5000", gpu.Version);
        Assert.Equal(0, gpu.DeviceProblemCode);
        Assert.Equal(4, gpu.HardwareIds.Count);
        Assert.Contains(gpu.HardwareIds, i => i.ToString() == @"PCI\VEN_8086&DEV_9A49&SUBSYS_22128086&REV_01" && i.Enumerator == "PCI");
        Assert.Equal(4, gpu.CompatibleIds.Count);
        // MatchingDeviceId is parsed into an identifier whose ToString gives back the original
        // text.
        Assert.Equal(@"PCI\VEN_8086&DEV_9A49", gpu.MatchingDeviceId?.ToString());

        var audio = Assert.IsType<MediaDevice>(Assert.Single(devices, d => d is MediaDevice));
        Assert.Equal("Intel(R) Display Audio", audio.DisplayName);
        Assert.Equal(new Guid(Setup.MediaGuid), audio.ClassGuid);
        Assert.Equal(2, audio.HardwareIds.Count);
        Assert.Equal(2, audio.CompatibleIds.Count);
    }

    [Fact]
    public async Task DeviceWithoutAProperty_LoadsWithThatFieldEmpty_AndAnAbsentDeviceOnlyWhenAskedFor()
    {
        var setup = new Setup($"""
            [Gpu]
            ClassGuid = {Setup.DisplayGuid}
            DeviceDesc = Intel Graphics
            HardwareIds = PCI\VEN_8086&DEV_46A6

            [Unplugged]
            ClassGuid = {Setup.DisplayGuid}
            HardwareIds = PCI\VEN_8086&DEV_56A0
            Present = 0
            """);

        // The Unplugged section is marked Present = 0, so only the first device is returned here.
        var gpu = Assert.IsType<DisplayDevice>(Assert.Single(await setup.Devices.SupportedDevices));

        Assert.Equal("Intel Graphics", gpu.DisplayName); // no friendly name: the description
        // Missing properties give null for text, 0 for the problem code and empty identifier
        // lists.
        Assert.Null(gpu.Version);
        Assert.Null(gpu.Manufacturer);
        Assert.Equal(0, gpu.DeviceProblemCode);
        Assert.Null(gpu.DriverStoreLocationPath);
        Assert.Empty(gpu.CompatibleIds);
        Assert.Empty(gpu.ExtendedConfigurationIds);
        Assert.Null(gpu.MatchingDeviceId);
        Assert.Equal(@"PCI\VEN_8086&DEV_46A6", Assert.Single(gpu.HardwareIds).ToString());

        // Asking for devices that are not present as well adds Unplugged.
        Assert.Equal(2, (await setup.Devices.SupportedDevicesIncludingNotPresent).Count);
    }
}
