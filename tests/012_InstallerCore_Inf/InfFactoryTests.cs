/*
 * Checks that the INF factory reads a display INF into its model. The version and date come from
 * DriverVer, the provider is resolved through [Strings], and design and purpose come from
 * [PackageInfo]. Models sections carry their target OS, entries carry compatible ids, and install
 * sections carry copy lists, registry lists and services. NewDir, CreateFactory, Write and
 * DisplayInf are shared with InfRulesTests through a static import. Each test writes its INF into
 * a new temp folder and builds a new container.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Installer.Core;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfFileApiModels.Sections.DDInstall;
using Installer.Core.Services.Readers.InfFilesReader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace InstallerCoreInf.Tests;

public class InfFactoryTests
{
    // Shaped as real display INFs are: decorated Models and install sections, %tokens% from
    // [Strings], a continued line, comments, keyless lines and a quoted value with a comma.
    internal const string DisplayInf = """
        ; Intel graphics test INF
        [Version]
        Signature   = "$WINDOWS NT$"
        Class       = Display
        ClassGUID   = {4d36e968-e325-11ce-bfc1-08002be10318}
        Provider    = %Intel%
        CatalogFile = iigd_dch.cat
        DriverVer   = 09/03/2026,32.0.101.7092   ; date, version

        [PackageInfo]
        DCH
        Type = Unified

        [DestinationDirs]
        DefaultDestDir = 13

        [Manufacturer]
        %Intel% = IntelGfx, NTamd64.10.0...22000, NTamd64.10.0...26100

        [IntelGfx.NTamd64.10.0...22000]
        %iTGLGT2% = iTGL_w10, PCI\VEN_8086&DEV_9A49, \
                    PCI\VEN_8086&CC_0300
        %iADLPGT2% = iADLP_w10, PCI\VEN_8086&DEV_46A6

        [IntelGfx.NTamd64.10.0...26100]
        %iADLPGT2% = iADLP_w10, PCI\VEN_8086&DEV_46A6

        [iTGL_w10.NTamd64]
        CopyFiles = Igfx.Dll, Igfx.Sys
        AddReg    = iTGL_SoftwareDeviceSettings

        [iTGL_w10.NTamd64.Services]
        AddService = igfx, 0x00000002, igfx_Service_Inst, igfx_EventLog_Inst
        DelService = igfxold, 0x00000004
        DelService = igfxlegacy

        [iADLP_w10.NTamd64]
        CopyFiles = Igfx.Sys

        [igfx_Service_Inst]
        ServiceType    = 1
        StartType      = 3
        ErrorControl   = 0
        LoadOrderGroup = Video
        ServiceBinary  = %13%\igdkmd64.sys

        [igfx_EventLog_Inst]
        AddReg = igfx_EventLog_AddReg

        [Igfx.Dll]
        igdumdim64.dll,,,0x00004000
        igd10iumd64.dll

        [Igfx.Sys]
        igdkmd64.sys

        [iTGL_SoftwareDeviceSettings]
        HKR,, DriverDesc, %REG_SZ%, "Intel(R) Graphics, TGL"   ; the comma is part of the value
        HKR,, InstalledDisplayDrivers, %REG_MULTI_SZ%, igdumdim64, igd10iumd64

        [Strings]
        Intel = "Intel Corporation"
        iTGLGT2 = "Intel(R) Iris(R) Xe Graphics"
        iADLPGT2 = "Intel(R) Graphics"
        REG_SZ = 0x00000000
        REG_MULTI_SZ = 0x00010000
        """;

    /// <summary>
    /// The GUID in "N" form makes each folder unique to one call. The folder is only named here;
    /// Write creates it.
    /// </summary>
    internal static string NewDir() => Path.Combine(Path.GetTempPath(), "InstallerCoreInf_" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// The type's static constructor runs once, before the first test of this class uses it.
    /// </summary>
    static InfFactoryTests()
    {
        // As the program does at its start: without a prepared logger, errors go to the Windows event log.
        Logger.PrepareLogger(null!, null!, new[] { Path.Combine(Path.GetTempPath(), "InstallerCoreInf.Tests.log") });
    }

    /// <summary>
    /// A new service provider on each call, so no factory state carries from one test to another.
    /// </summary>
    internal static IInfFileFactory CreateFactory() =>
        new ServiceCollection().AddInstallerCore().BuildServiceProvider().GetRequiredService<IInfFileFactory>();

    /// <summary>
    /// Creating a folder that already exists does nothing. The file is overwritten, and its full
    /// path is returned so tests can compare it with InfFilePath.
    /// </summary>
    internal static string Write(string dir, string name, string text)
    {
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public async Task DisplayInf_IsReadIntoTheModel()
    {
        // the install sections decorated with this machine's architecture, as Windows looks for them
        var arch = RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "arm64" : "amd64";
        // The Replace renames only the TGL install section and its .Services section. For example,
        // on arm64 they become iTGL_w10.NTarm64 and iTGL_w10.NTarm64.Services, while the models
        // sections stay NTamd64.
        var path = Write(NewDir(), "iigd_dch.inf", DisplayInf.Replace("iTGL_w10.NTamd64", "iTGL_w10.NT" + arch));

        var inf = Assert.IsType<DisplayInfFile>(Assert.Single(await CreateFactory().CreateInfFilesFromPathsAsync(new[] { path })));

        // The trailing "; date, version" comment on DriverVer must be dropped before the version
        // parses.
        Assert.Equal(new Version(32, 0, 101, 7092), inf.Version);
        // DriverVer's date is read month first, so 09/03 is the third of September.
        Assert.Equal(new DateOnly(2026, 9, 3), inf.Date);
        // The provider token %Intel% is replaced by its quoted [Strings] value without the quotes.
        Assert.Equal("Intel Corporation", inf.VersionSection.Provider);
        Assert.Equal("Display", inf.VersionSection.Class);
        Assert.True(inf.IsIntelManufacturer);
        // Design type and purpose come from the keyless "DCH" line and "Type = Unified" in
        // [PackageInfo].
        Assert.Equal(InfFileDesignType.Dch, inf.DesignType);
        Assert.Equal(GfxDchInfFilePurpose.Unified, inf.DchInfFilePurpose);
        Assert.True(inf.IsGfxDriver);

        // Sorting by section name puts the 22000 section first, so the indexes below are fixed.
        var models = inf.ModelsSections.OrderBy(m => m.SectionName).ToList();
        Assert.Equal(new[] { "22000", "26100" }, models.Select(m => m.TargetOsVersion.BuildNumber));
        Assert.All(models, m => Assert.Equal("amd64", m.TargetOsVersion.CpuArchitecture));
        // The backslash continues the TGL line, so its second id joins that entry rather than
        // becoming an entry of its own. The first section therefore has exactly two entries.
        Assert.Equal(new[] { @"PCI\VEN_8086&DEV_9A49", @"PCI\VEN_8086&DEV_46A6" }, models[0].ModelsEntries.Select(e => e.HardwareId.ToString()));
        Assert.Equal(new[] { @"PCI\VEN_8086&DEV_46A6" }, models[1].ModelsEntries.Select(e => e.HardwareId.ToString()));

        var tgl = models[0].ModelsEntries.First();
        Assert.Equal("Intel(R) Iris(R) Xe Graphics", tgl.DeviceDescription);
        Assert.Equal(new[] { @"PCI\VEN_8086&CC_0300" }, tgl.CompatibleIds);

        // An entry holds both its install section and its .Services section, and OfType picks each
        // by type.
        var install = Assert.Single(tgl.DdInstallSections.OfType<DDInstallSection>());
        Assert.Equal("iTGL_w10.NT" + arch, install.SectionName);
        var copied = install.CopyFilesDirectives.SelectMany(d => d.CopyFilesSections).SelectMany(c => c.CopyFilesListEntries);
        // File names come in CopyFiles order: the two of Igfx.Dll, then Igfx.Sys. Only the first
        // field of "igdumdim64.dll,,,0x00004000" is the name.
        Assert.Equal(new[] { "igdumdim64.dll", "igd10iumd64.dll", "igdkmd64.sys" }, copied.Select(e => e.DestinationFileName));
        var registry = install.AddRegDirectives.SelectMany(d => d.AddRegistrySections).SelectMany(r => r.AddRegistryEntries).ToList();
        // The quoted value keeps its comma and stays one value, and the trailing comment is
        // dropped.
        Assert.Equal(new[] { "Intel(R) Graphics, TGL" }, registry.Single(r => r.ValueEntryName == "DriverDesc").Values);
        // Unquoted values after the type field split at commas into separate values.
        Assert.Equal(new[] { "igdumdim64", "igd10iumd64" }, registry.Single(r => r.ValueEntryName == "InstalledDisplayDrivers").Values);

        var service = Assert.Single(tgl.DdInstallSections.OfType<DDInstallServicesSection>().Single().AddServices);
        Assert.Equal("igfx", service.ServiceName);
        // The hex flag field 0x00000002 is read as the number 2.
        Assert.Equal(2, service.Flags);
        Assert.Equal("igfx_EventLog_Inst", service.EventLogInstallSection);
    }
}
