/*
 * Builds the installer's service container for tests over a fresh temp folder. Each Root registers
 * the AddInstallerCore services and then its own two: a command-line collector that returns the
 * constructor's arguments, and an installer locator rooted at the folder's "package" subfolder.
 * Tests put files there with Write, take INF text from DisplayInf, and resolve services with Get.
 * The static constructor prepares the shared logger once, before any Root exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Installer.Core;
using Installer.Core.Services.Collectors.CommandLineArgsCollector;
using Installer.Core.Services.Locators.InstallerLocator;
using Installer.Core.Utilities.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace InstallerCoreServices.Tests;

/// <summary>The composition root over a temp folder: the package folder and the command line are the test's.</summary>
internal sealed class Root
{
    /// <summary>
    /// The folder name carries a new GUID, so no two Roots share a folder. The folder exists as
    /// soon as this initializer runs, before the constructor body.
    /// </summary>
    public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "servicesTests_" + Guid.NewGuid().ToString("N"))).FullName;
    public readonly ServiceProvider Services;

    static Root()
    {
        Logger.PrepareLogger(null!, null!, new[] { Path.Combine(Path.GetTempPath(), "InstallerCoreServices.Tests.log") });
    }

    public Root(params string[] args)
    {
        // These singletons are registered after AddInstallerCore, so they are the ones
        // GetRequiredService returns, because the last registration of a service type wins.
        Services = new ServiceCollection().AddInstallerCore()
            .AddSingleton<ICommandLineArgsCollector>(new Args(args))
            .AddSingleton<IInstallerLocator>(new PackageLocator(Path.Combine(Dir, "package")))
            .BuildServiceProvider();
    }

    public T Get<T>() => Services.GetRequiredService<T>();

    public string Write(string relativePath, string text = "")
    {
        var path = Path.Combine(Dir, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// The class GUID goes through an interpolated string literal because braces in this
    /// single-dollar raw string start interpolations. An empty extraVersionLine leaves a blank line
    /// in [Version].
    /// </summary>
    public static string DisplayInf(string extraVersionLine = "") => $"""
        [Version]
        Signature = "$WINDOWS NT$"
        ClassGUID = {"{4d36e968-e325-11ce-bfc1-08002be10318}"}
        Provider = %Intel%
        DriverVer = 05/10/2024,31.0.101.5522
        {extraVersionLine}

        [Manufacturer]
        %Intel% = IntelGfx, NTamd64.10.0...19041

        [IntelGfx.NTamd64.10.0...19041]
        %Gpu% = Gpu_Install, PCI\VEN_8086&DEV_9A49

        [Strings]
        Intel = "Intel Corporation"
        Gpu = "Intel Graphics"
        """;

    private sealed class Args(string[] args) : ICommandLineArgsCollector
    {
        public ICollection<string> GetCommandLineArgs() => args;
    }

    /// <summary>The installer's folder is that of its running program; here, the test's package folder.</summary>
    private sealed class PackageLocator(string directory) : IInstallerLocator
    {
        public DirectoryInfo LocateDriverPackageDirectory() => new(directory);

        public string GetInstallerFileName() => Path.Combine(directory, "Installer");
    }
}
