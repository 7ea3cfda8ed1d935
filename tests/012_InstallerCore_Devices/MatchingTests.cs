/*
 * Checks how devices are matched to INF files. The compatibility validator picks one models entry
 * of an INF for a device, and the installer INF selector returns the package INFs that support a
 * device, newest first. The driver-store selector finds the store INFs a device read from the
 * device file uses, and the bundle collector pairs each device with its best package INF for the
 * details report. Each test builds its own Setup over a fresh temp folder and writes INFs under
 * pkg/ or store/. Any device text it needs is passed to Setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.IdentifierTypes;
using Installer.Core.Services.Collectors.DeviceBundleCollector;
using Installer.Core.Services.DeviceInfFileMatcher.InstallerInfSelector;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Xunit;

namespace InstallerCoreDevices.Tests;

/// <summary>
/// The collection turns off parallel runs because each Setup points one process-wide environment
/// variable at its own device file.
/// </summary>
[Collection("setupapi devices")]
public class MatchingTests
{
    /// <summary>
    /// The class GUID given to the extension INF in the driver-store test, in place of the display
    /// GUID that the base INF carries.
    /// </summary>
    private const string ExtensionGuid = "{e2f84ce7-8efa-411c-aa69-97454ca4cb57}";

    /// <summary>
    /// The first array holds the hardware ids and the remaining arguments are compatible ids, all
    /// parsed as PCI identifiers. For example, Gpu(ids) with nothing more gives an empty compatible
    /// list.
    /// </summary>
    private static DisplayDevice Gpu(string[] hardwareIds, params string[] compatibleIds) => new()
    {
        DisplayName = "test GPU",
        HardwareIds = hardwareIds.Select(i => (IIdentifier)new PciDeviceIdentifier(i)).ToList(),
        CompatibleIds = compatibleIds.Select(i => (IIdentifier)new PciDeviceIdentifier(i)).ToList(),
    };

    [Fact]
    public async Task CompatibilityValidation_MatchesTheMostSpecificIdOfThisSystemsModelsSections()
    {
        // The device file is empty because this test hands devices built by Gpu straight to the
        // validator.
        var setup = new Setup("");
        // The architecture this machine is not, used to add a models section that the match must
        // ignore.
        var other = Setup.Arch == "amd64" ? "arm64" : "amd64";
        // Three entries go into this machine's section. An appended section for the other
        // architecture holds the most specific id of all. The Replace lists that section on the
        // manufacturer line: on amd64 the line gains "NTarm64.10.0...19041" before the existing
        // decoration.
        var path = setup.Write("pkg/iigd_dch.inf", Setup.Inf(Setup.DisplayGuid, "01/10/2026,31.0.101.1000",
            @"%Gfx% = iTGL_w10, PCI\VEN_8086&DEV_9A49",
            @"%Gfx% = iTGL_sub, PCI\VEN_8086&DEV_9A49&SUBSYS_22128086",
            @"%Gfx% = iADL_w10, PCI\VEN_8086&DEV_46A6, PCI\VEN_8086&DEV_46A6&REV_0C") + $"""

            [Intel.NT{other}.10.0...19041]
            %Gfx% = iTGL_other, PCI\VEN_8086&DEV_9A49&SUBSYS_22128086&REV_01
            """.Replace("Intel, NT", $"Intel, NT{other}.10.0...19041, NT"));
        // The factory must turn the one path into exactly one INF.
        var inf = Assert.Single(await setup.InfFactory.CreateInfFilesFromPathsAsync(new[] { path }));

        // the ids come in any order, as the loaders gather them; the most specific one wins
        var tgl = Gpu(new[] { @"PCI\VEN_8086&DEV_9A49&CC_0300", @"PCI\VEN_8086&DEV_9A49&SUBSYS_22128086&REV_01", @"pci\ven_8086&dev_9a49&subsys_22128086" },
            @"PCI\VEN_8086&DEV_9A49", @"PCI\VEN_8086&DEV_9A49&REV_01");
        // The SUBSYS hardware id is lower case and not first, yet it must win over the plain DEV
        // entry. The REV_01 entry is more specific still, but it lies in the other architecture's
        // section and must not be chosen.
        Assert.Single(setup.Compatibility.SelectInfsThatSupportDevice(tgl, new[] { inf }));
        // The tuple form also gives the models section the entry came from, which must be this
        // machine's section.
        var (entry, section) = setup.Compatibility.MatchingModelsEntryForDeviceWithModelSection(tgl, inf);
        Assert.Equal("iTGL_sub", entry?.InstallSectionName);
        Assert.Equal($"Intel.NT{Setup.Arch}.10.0...19041", section?.SectionName);

        // only a compatible id of the device names the entry (as the entry's own compatible id)
        var adl = Gpu(new[] { @"PCI\VEN_8086&DEV_46A6&SUBSYS_00000000&REV_0C" }, @"PCI\VEN_8086&DEV_46A6&REV_0C");
        // The hardware id with SUBSYS_00000000 matches no entry. The device's compatible id equals
        // the second id the entry lists, so the entry is found through that id.
        Assert.Equal("iADL_w10", setup.Compatibility.MatchingModelsEntryForDevice(adl, inf)?.InstallSectionName);

        // A device id that no entry names.
        var unknown = Gpu(new[] { @"PCI\VEN_8086&DEV_FFFF" });
        Assert.Empty(setup.Compatibility.SelectInfsThatSupportDevice(unknown, new[] { inf }));
        // With no match, both parts of the tuple are null rather than an exception being thrown.
        Assert.Equal((null, null), setup.Compatibility.MatchingModelsEntryForDeviceWithModelSection(unknown, inf));
    }

    [Fact]
    public async Task InstallerInfSelector_GivesThePackageInfsThatSupportTheDevice_NewestFirst()
    {
        // The selector finds the INFs itself under pkg/, through the package locator that Setup
        // registers.
        var setup = new Setup("");
        var model = @"%Gfx% = iTGL_w10, PCI\VEN_8086&DEV_9A49";
        var older = setup.Write("pkg/a/iigd_dch.inf", Setup.Inf(Setup.DisplayGuid, "01/10/2025,31.0.101.1000", model));
        var newer = setup.Write("pkg/b/iigd_dch.inf", Setup.Inf(Setup.DisplayGuid, "01/10/2026,32.0.101.2000", model));
        // This INF has the highest version but names another device id, so it must be left out.
        var unrelated = setup.Write("pkg/c/iigd_dch.inf", Setup.Inf(Setup.DisplayGuid, "01/10/2027,33.0.101.3000", @"%Gfx% = iDG2, PCI\VEN_8086&DEV_56A0"));

        var infs = await setup.Get<IInstallerInfSelector>().GetMatchingInfFilesForDeviceAsync(Gpu(new[] { @"PCI\VEN_8086&DEV_9A49" }));

        // Order follows DriverVer: 32.0.101.2000 comes before 31.0.101.1000.
        Assert.Equal(new[] { newer, older }, infs.Select(i => i.InfFilePath));
    }

    [Fact]
    public async Task DriverStoreInfFileSelector_FindsTheStoreInfsOfADevice()
    {
        // The GPU's device text gains a driver key, DriverInfPath naming oem5.inf, and
        // ExtendedConfigurationIds naming oem6.inf with its models entry. [Unused] adds a second
        // device with one hardware id and no driver keys. [DriverStore] maps each oem name to a
        // file under store/.
        var setup = new Setup(DevicesTests.GpuDevice + $"""
            Driver = {Setup.DisplayGuid}\0001
            DriverInfPath = oem5.inf
            ExtendedConfigurationIds = "oem6.inf:PCI\VEN_8086&DEV_9A49,iTGL_ext,01/10/2026,31.0.101.1000"

            [Unused]
            ClassGuid = {Setup.DisplayGuid}
            HardwareIds = PCI\VEN_8086&DEV_56A0

            [DriverStore]
            oem5.inf = store/iigd_dch.inf_{Setup.Arch}_1/iigd_dch.inf
            oem6.inf = store/iigd_ext.inf_{Setup.Arch}_1/iigd_ext.inf
            """);
        // The files are written at the store paths the device file maps oem5.inf and oem6.inf to.
        var baseInf = setup.Write($"store/iigd_dch.inf_{Setup.Arch}_1/iigd_dch.inf", Setup.Inf(Setup.DisplayGuid, "01/10/2026,31.0.101.1000", @"%Gfx% = iTGL_w10, PCI\VEN_8086&DEV_9A49"));
        var extInf = setup.Write($"store/iigd_ext.inf_{Setup.Arch}_1/iigd_ext.inf", Setup.Inf(ExtensionGuid, "01/10/2026,31.0.101.1000", @"%Gfx% = iTGL_ext, PCI\VEN_8086&DEV_9A49"));
        var devices = await setup.Devices.SupportedDevices;
        // The unused device lists a single hardware id, so the count of four tells the GPU apart.
        var gpu = devices.Single(d => d.HardwareIds.Count == 4);
        var unused = devices.Single(d => d != gpu);

        // DriverInfPath resolves through [DriverStore] to the base INF's full path.
        Assert.Equal(baseInf, gpu.DriverStoreLocationPath);
        Assert.Equal(baseInf, (await setup.DriverStore.CollectBaseDriverInUseForDeviceAsync(gpu))?.InfFilePath);
        // The extension driver comes from ExtendedConfigurationIds, and the matching collector on
        // the next line returns only the base INF.
        Assert.Equal(extInf, Assert.Single(await setup.DriverStore.CollectExtensionDriversInUseForDeviceAsync(gpu)).InfFilePath);
        Assert.Equal(baseInf, Assert.Single(await setup.DriverStore.CollectMatchingIntelDriversForDeviceAsync(gpu)).InfFilePath);

        // A device without driver keys gives null and empty results rather than an exception.
        Assert.Null(await setup.DriverStore.CollectBaseDriverInUseForDeviceAsync(unused));
        Assert.Empty(await setup.DriverStore.CollectExtensionDriversInUseForDeviceAsync(unused));
        Assert.Empty(await setup.DriverStore.CollectMatchingIntelDriversForDeviceAsync(unused));
    }

    [Fact]
    public async Task DeviceBundleCollector_GivesABundlePerDevice_AndTheReportNamesTheirInfs()
    {
        // The device file holds a display device and an audio device, each to be paired with its
        // own package INF.
        var setup = new Setup(DevicesTests.GpuDevice + DevicesTests.AudioDevice);
        var gfx = setup.Write("pkg/Graphics/iigd_dch.inf", Setup.Inf(Setup.DisplayGuid, "01/10/2026,32.0.101.2000",
            @"%Gfx% = iTGL_w10, PCI\VEN_8086&DEV_9A49"));
        // The audio INF carries the media class GUID and an audio hardware id, so it can only
        // match the media device.
        var audio = setup.Write("pkg/Audio/IntcDAud.inf", Setup.Inf(Setup.MediaGuid, "01/10/2026,10.29.0.1000",
            @"%Audio% = IntcDAud, INTELAUDIO\FUNC_01&VEN_8086&DEV_2812"));
        var bundles = await setup.Get<IDeviceBundleCollector>().IntelDevicesWithMatchingInfFiles;

        Assert.Equal(2, bundles.Count);
        Assert.Equal(gfx, bundles.Single(b => b.Device is DisplayDevice).BestMatchingInstallerInf?.InfFilePath);
        Assert.Equal(audio, bundles.Single(b => b.Device is MediaDevice).BestMatchingInstallerInf?.InfFilePath);
        // The report lists each device under a "Device name: " line, and Block slices out one
        // device's part of it.
        var report = setup.Get<IDeviceBundleDetailsPreparer>().PrepareDetailedInfoAboutDeviceBundles(bundles, "Devices:");
        string Block(string device) // the report's part on one device
        {
            var start = report.IndexOf("Device name: " + device, StringComparison.Ordinal);
            // Searching from start + 1 skips the heading just found. When no later heading exists,
            // the slice runs to the end of the report.
            var next = report.IndexOf("Device name: ", start + 1, StringComparison.Ordinal);
            return next < 0 ? report[start..] : report[start..next];
        }

        var gpuBlock = Block("Intel® Iris® Xe Graphics");
        Assert.Contains($"INF file path: \"{gfx}\"", gpuBlock);
        Assert.Contains($"INF Models Section: \"Intel.NT{Setup.Arch}.10.0...19041\"", gpuBlock);
        // The report rebuilds the entry with no space after the comma, unlike the INF line it came
        // from.
        Assert.Contains(@"INF Models Entry: ""%Gfx% = iTGL_w10,PCI\VEN_8086&DEV_9A49""", gpuBlock);
        Assert.Contains($"INF file path: \"{audio}\"", Block("Intel(R) Display Audio"));
    }
}
