using System;
using System.IO;
using System.Runtime.InteropServices;
using Installer.Core;
using Installer.Core.Services.Collectors.DeviceCollector;
using Installer.Core.Services.DeviceInfFileMatcher.CompatibilityValidator;
using Installer.Core.Services.DeviceInfFileMatcher.DriverStoreInfSelector;
using Installer.Core.Services.Locators.DriverStoreLocator;
using Installer.Core.Services.Locators.InstallerLocator;
using Installer.Core.Services.Readers.InfFilesReader;
using Installer.Core.Utilities.Logging;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace InstallerCoreDevices.Tests;

/// <summary>The stand-in reads the device file from the process environment: the tests that set it run one at a time.</summary>
[CollectionDefinition("setupapi devices", DisableParallelization = true)]
public class SetupApiDevicesCollection
{
}

/// <summary>The composition root over a temp folder: the package is its pkg/ folder, the driver store its store/ folder.</summary>
internal sealed class Setup
{
    public const string DisplayGuid = "{4d36e968-e325-11ce-bfc1-08002be10318}";
    public const string MediaGuid = "{4d36e96c-e325-11ce-bfc1-08002be10318}";

    public static readonly string Arch = RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "arm64" : "amd64";

    public readonly string Dir = Path.Combine(Path.GetTempPath(), "devTests_" + Guid.NewGuid().ToString("N"));
    public readonly ServiceProvider Services;
    public readonly IInfFileFactory InfFactory;
    public readonly ICompatibilityValidationManager Compatibility;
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

        Services = new ServiceCollection().AddInstallerCore()
            .AddSingleton<IDriverStoreLocator>(new StoreLocator(Path.Combine(Dir, "store")))
            .AddSingleton<IInstallerLocator>(new PackageLocator(Path.Combine(Dir, "pkg")))
            .BuildServiceProvider();
        InfFactory = Get<IInfFileFactory>();
        Compatibility = Get<ICompatibilityValidationManager>();
        Devices = Get<IDevicesCollector>();
        DriverStore = Get<IDriverStoreInfFileSelector>();
    }

    public T Get<T>() => Services.GetRequiredService<T>();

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

    /// <summary>The installer's folder is that of its running program; here, the test's pkg/ folder.</summary>
    private sealed class PackageLocator(string directory) : IInstallerLocator
    {
        public DirectoryInfo LocateDriverPackageDirectory() => new(directory);

        public string GetInstallerFileName() => Path.Combine(directory, "Installer");
    }

    private sealed class StoreLocator(string path) : DriverStoreLocator
    {
        public override DirectoryInfo LocateDriverStoreDirectory() => new(path);
    }

    // .NET keeps its own copy of the environment on Linux; the native stand-in reads the C library's.
    [DllImport("libc", CharSet = CharSet.Ansi)]
    private static extern int setenv(string name, string value, int overwrite);
}
