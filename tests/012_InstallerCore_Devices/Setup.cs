using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Installer.Core.Models;
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.Factory;
using Installer.Core.Services.Collectors.DeviceCollector;
using Installer.Core.Services.Collectors.DriverCollector;
using Installer.Core.Services.DeviceInfFileMatcher.CompatibilityValidator;
using Installer.Core.Services.DeviceInfFileMatcher.DriverStoreInfSelector;
using Installer.Core.Services.Locators.DriverStoreLocator;
using Installer.Core.Services.Locators.FileLocator;
using Installer.Core.Services.Readers.DevicesReader;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceDriverStoreLocator;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DevicePropertyLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.GfxDeviceTypeDefiner;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.StringToIdentifierConverter;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader.Loaders;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.DisplayDeviceLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.DisplayDeviceLoader.Loaders;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.MediaDeviceLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.MediaDeviceLoader.Loaders;
using Installer.Core.Services.Readers.Helpers.ManufacturerDefiner;
using Installer.Core.Services.Readers.InfFilesReader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers.GfxPurposeDefiner;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.DisplayInfFileLoader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.DisplayInfFileLoader.Loaders;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.AudioDriverDefiner;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.DestinationDirsSectionReader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.GfxDriverDefiner;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.InfFileDesignDefiner;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.ManufacturerSectionReader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.ModelsSectionsReader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.Helpers.VersionSectionReader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.InfFileBaseLoader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.InfFileBaseLoader.Loaders;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.MediaInfFileLoader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.MediaInfFileLoader.Loaders;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;
using Xunit;
using InfBaseLoader = Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.InfFileBaseLoader.Loaders.IBaseLoader;
using InfLoader = Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.ILoader;
using InfDisplayLoader = Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.DisplayInfFileLoader.Loaders.IDisplayLoader;
using InfMediaLoader = Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.MediaInfFileLoader.Loaders.IMediaLoader;
using DeviceDisplayLoader = Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.DisplayDeviceLoader.Loaders.IDisplayLoader;
using DeviceMediaLoader = Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.MediaDeviceLoader.Loaders.IMediaLoader;

namespace InstallerCoreDevices.Tests;

/// <summary>The stand-in reads the device file from the process environment: the tests that set it run one at a time.</summary>
[CollectionDefinition("setupapi devices", DisableParallelization = true)]
public class SetupApiDevicesCollection
{
}

/// <summary>The project's classes put together as the installer's composition root puts them, over a temp folder.</summary>
internal sealed class Setup
{
    public const string DisplayGuid = "{4d36e968-e325-11ce-bfc1-08002be10318}";
    public const string MediaGuid = "{4d36e96c-e325-11ce-bfc1-08002be10318}";

    public static readonly string Arch = RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "arm64" : "amd64";

    public readonly string Dir = Path.Combine(Path.GetTempPath(), "devTests_" + Guid.NewGuid().ToString("N"));
    public readonly IInfFileFactory InfFactory;
    public readonly ICompatibilityValidationManager Compatibility = new CompatibilityValidationManager();
    public readonly IDevicesCollector Devices;
    public readonly IDriverStoreInfFileSelector DriverStore;

    static Setup()
    {
        Logger.PrepareLogger(null!, null!, new[] { Path.Combine(Path.GetTempPath(), "InstallerCoreDevices.Tests.log") });
    }

    /// <param name="deviceFile">The device file's text (written as devices.txt and named by SETUPAPI_STUB_DEVICES).</param>
    public Setup(string deviceFile)
    {
        Directory.CreateDirectory(Dir);
        setenv("SETUPAPI_STUB_DEVICES", Write("devices.txt", deviceFile), 1);

        var versionReader = new VersionSectionReader();
        var infBase = new InfFileBaseLoader(new InfBaseLoader[]
        {
            new VersionSectionLoader(versionReader),
            new ManufacturerSectionLoader(new ManufacturerSectionReader()),
            new ModelsSectionsLoader(new ModelsSectionsReader(), new ManufacturerSectionReader()),
            new ManufacturerLoader(new ManufacturerDefiner(), versionReader),
            new InfFileDesignLoader(new InfFileDesignDefiner()),
            new DestinationDirsSectionLoader(new DestinationDirsSectionReader()),
        });
        InfFactory = new InfFileFactory(new InfFileLoader(new InfLoader[]
        {
            new Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.DisplayInfFileLoader.DisplayInfFileLoader(
                new InfDisplayLoader[] { new GfxDriverInfoLoader(new GfxDriverDefiner()), new GfxInfFilePurposeLoader(new GfxDchPurposeDefiner()) }),
            new Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.MediaInfFileLoader.MediaInfFileLoader(
                new InfMediaLoader[] { new AudioDriverInfoLoader(new AudioDriverDefiner()) }),
        }, infBase));

        var getter = new DevicePropertyGetter();
        var ids = new IdentifierFactory();
        var converter = new StringToIdentifierConverter(ids);
        var deviceBase = new BaseDeviceLoader(new Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader.Loaders.IBaseLoader[]
        {
            new HardwareIdsLoader(getter, ids),
            new DisplayNameLoader(getter),
            new SimplePropertiesLoader(getter),
            new DeviceProblemCodeLoader(getter),
            new DriverStoreLocationPathLoader(new DeviceDriverStoreLocator(), getter),
            new ExtendedConfigurationIdsLoader(getter),
        });
        var deviceLoaders = new ILoader[]
        {
            new Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.DisplayDeviceLoader.DisplayDeviceLoader(new DeviceDisplayLoader[]
            {
                new GfxHardwareIdsLoader(converter), new GfxCompatibleIdsLoader(getter, converter),
                new GfxMatchingDeviceIdLoader(getter, ids), new GfxDeviceTypeLoader(new GfxDeviceTypeDefiner()), new GfxWorkstationTypeLoader(),
            }),
            new MediaDeviceLoader(new DeviceMediaLoader[]
            {
                new MediaHardwareIdsLoader(converter), new MediaCompatibleIdsLoader(getter, converter), new MediaMatchingDeviceIdLoader(getter, ids),
            }),
        };
        Devices = new DevicesCollector(new DeviceFactory(new DeviceLoader(deviceLoaders, deviceBase)), new ManufacturerDefiner(), getter);

        var storeCollector = new DriverStoreDriverCollector(new StoreLocator(Path.Combine(Dir, "store")), new FileLocator(), InfFactory);
        DriverStore = new DriverStoreInfFileSelector(storeCollector, Compatibility, InfFactory);
    }

    public string Write(string relativePath, string text)
    {
        var path = Path.Combine(Dir, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>A small Intel INF: its Models lines go to one section decorated for this machine.</summary>
    public static string Inf(string classGuid, string driverVer, params string[] models) => $"""
        [Version]
        Signature = "$WINDOWS NT$"
        ClassGUID = {classGuid}
        Provider = %Intel%
        DriverVer = {driverVer}

        [Manufacturer]
        %Intel% = Intel, NT{Arch}.10.0...19041

        [Intel.NT{Arch}.10.0...19041]
        {string.Join("\n", models)}

        [Strings]
        Intel = "Intel Corporation"
        """;

    /// <summary>The installer package's INF files, as the installer's own collector hands them out.</summary>
    public IInstallerDriverCollector Package(params string[] paths) => new PackageCollector(InfFactory, paths);

    private sealed class PackageCollector(IInfFileFactory factory, string[] paths) : IInstallerDriverCollector
    {
        public AsyncLazy<ICollection<IInfFile>> InstallerInfFiles { get; } = new(() => factory.CreateInfFilesFromPathsAsync(paths));
    }

    private sealed class StoreLocator(string path) : DriverStoreLocator
    {
        public override DirectoryInfo LocateDriverStoreDirectory() => new(path);
    }

    // .NET keeps its own copy of the environment on Linux; the native stand-in reads the C library's.
    [DllImport("libc", CharSet = CharSet.Ansi)]
    private static extern int setenv(string name, string value, int overwrite);
}
