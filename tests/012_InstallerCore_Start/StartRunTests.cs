/*
 * Runs the built InstallerStart program as a child process on a package folder made for the test.
 * It copies the program's build output into a temp "package" folder and writes an INF under
 * Graphics whose model section is decorated for this machine's architecture. It writes a device
 * list, names it to the child in SETUPAPI_STUB_DEVICES, and runs the program with --report from
 * the temp folder. It then checks the exit code and the report for the detected device, the
 * matching INF path and its models entry.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace InstallerCoreStart.Tests;

public class StartRunTests
{
    /// <summary>The start's build output, beside this test's: InstallerStart/bin/(configuration)/(framework).</summary>
    private static string StartBuildDirectory()
    {
        // BaseDirectory ends with a separator. Trimming it makes Name the framework folder instead
        // of an empty string.
        var framework = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        var configuration = framework.Parent!;
        // For a base of R/A/B/bin/Debug/fw, framework is fw and configuration is Debug, and four
        // parents up from Debug give R. The result is R/InstallerStart/bin/Debug/fw.
        var root = configuration.Parent!.Parent!.Parent!.Parent!;
        return Path.Combine(root.FullName, "InstallerStart", "bin", configuration.Name, framework.Name);
    }

    /// <summary>
    /// Copies files and subfolders recursively. File.Copy without overwrite throws on an existing
    /// target, which the newly made package folder does not have.
    /// </summary>
    private static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var file in Directory.GetFiles(from))
        {
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        }

        foreach (var directory in Directory.GetDirectories(from))
        {
            Copy(directory, Path.Combine(to, Path.GetFileName(directory)));
        }
    }

    [Fact]
    public void Start_OnAPackageFolderAndADeviceFile_LogsTheDeviceWithItsMatchingInf()
    {
        var dir = Path.Combine(Path.GetTempPath(), "startRun_" + Guid.NewGuid().ToString("N"));
        var package = Path.Combine(dir, "package");
        Copy(StartBuildDirectory(), package);
        // Only Arm64 maps to arm64, and every other architecture gets amd64. The INF's NT
        // decoration below uses this value.
        var arch = System.Runtime.InteropServices.RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.Arm64 ? "arm64" : "amd64";
        var inf = Path.Combine(Directory.CreateDirectory(Path.Combine(package, "Graphics")).FullName, "iigd_dch.inf");
        File.WriteAllText(inf, $"""
            [Version]
            Signature = "$WINDOWS NT$"
            Class = Display
            ClassGUID = {"{4d36e968-e325-11ce-bfc1-08002be10318}"}
            Provider = %Intel%
            DriverVer = 05/10/2024,31.0.101.5522

            [Manufacturer]
            %Intel% = IntelGfx, NT{arch}.10.0...19041

            [IntelGfx.NT{arch}.10.0...19041]
            %iTGL% = iTGLD_w10_DS, PCI\VEN_8086&DEV_9A49

            [iTGLD_w10_DS]
            CopyFiles = Drv.Copy

            [Strings]
            Intel = "Intel Corporation"
            iTGL = "Intel(R) Iris(R) Xe Graphics"
            """);
        var devices = Path.Combine(dir, "devices.txt");
        File.WriteAllText(devices, """
            [Gpu]
            ClassGuid = {4d36e968-e325-11ce-bfc1-08002be10318}
            InstanceId = PCI\VEN_8086&DEV_9A49&SUBSYS_22128086&REV_01\3&11583659&0&10
            FriendlyName = "Intel Iris Xe Graphics"
            Manufacturer = Intel Corporation
            HardwareIds = PCI\VEN_8086&DEV_9A49&SUBSYS_22128086&REV_01, PCI\VEN_8086&DEV_9A49&SUBSYS_22128086, PCI\VEN_8086&DEV_9A49&CC_030000
            CompatibleIds = PCI\VEN_8086&DEV_9A49&REV_01, PCI\VEN_8086&DEV_9A49, PCI\VEN_8086
            """);
        var log = Path.Combine(dir, "run.log"); // a bare file name: the report lands in the current folder

        var start = new ProcessStartInfo(Path.Combine(package, OperatingSystem.IsWindows() ? "InstallerStart.exe" : "InstallerStart"), ["--report", "run.log"])
        {
            WorkingDirectory = dir,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.Environment["SETUPAPI_STUB_DEVICES"] = devices;
        using var process = Process.Start(start)!;
        // The captured output serves only as the failure message of the exit-code check.
        var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        Assert.True(process.WaitForExit(60_000));

        Assert.True(process.ExitCode == 0, output);
        var text = File.ReadAllText(log);
        Assert.Contains("Device detected: Intel Iris Xe Graphics", text);
        Assert.Contains("All matching Installer INF files:", text);
        // The expected path is the INF written into the package folder, shown in quotes.
        Assert.Contains($"INF file path: \"{inf}\"", text);
        Assert.Contains(@"INF Models Entry: ""Intel(R) Iris(R) Xe Graphics = iTGLD_w10_DS,PCI\VEN_8086&DEV_9A49""", text);
        Assert.Contains("Installation times:", text);
    }
}
