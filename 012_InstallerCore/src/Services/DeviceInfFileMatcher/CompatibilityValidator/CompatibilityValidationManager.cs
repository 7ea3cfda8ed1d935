/*
 * Matches devices to INF files the way Plug and Play ranks drivers, in short: a Models entry
 * supports a device when its hardware id or one of its compatible ids equals one of the device's
 * ids, without regard to case. The device's hardware ids come before its compatible ids (those
 * count for display and media devices), and within each list the more specific id comes first;
 * the loaders gather the ids in parallel, so their order is rebuilt from the ids themselves. Only
 * Models sections that apply to this system are searched: undecorated ones and those whose
 * TargetOSVersion names this machine's architecture (and, on Windows, a version not newer than
 * this one); decorated sections are searched before undecorated ones.
 */
using System.Runtime.InteropServices;
using Installer.Core.Models.InfFileApiModels.Sections.Models;
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.IdentifierTypes;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.DeviceInfFileMatcher.CompatibilityValidator;

public class CompatibilityValidationManager : ICompatibilityValidationManager
{
    /// <summary>Weights of the parts of an id (after the bus enumerator): a part naming the device
    /// outweighs all the parts below it together.</summary>
    private static readonly (string Prefix, int Weight)[] IdPartWeights =
        { ("DEV_", 16), ("SUBSYS_", 8), ("REV_", 4), ("VEN_", 2), ("CC_", 1) };

    public IEnumerable<IInfFile> SelectInfsThatSupportDevice(IDevice device, IEnumerable<IInfFile> infFiles)
    {
        if (device == null || infFiles == null)
        {
            return new List<IInfFile>();
        }

        return infFiles.Where(inf => inf != null && MatchingModelsEntryForDevice(device, inf) != null).ToList();
    }

    public ModelsEntry? MatchingModelsEntryForDevice(IDevice device, IInfFile infFile)
    {
        return MatchingModelsEntryForDeviceWithModelSection(device, infFile).ModelsEntry;
    }

    public (ModelsEntry? ModelsEntry, ModelsSection? ModelsSection) MatchingModelsEntryForDeviceWithModelSection(IDevice device, IInfFile infFile)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(device);
            ArgumentNullException.ThrowIfNull(infFile);

            var sections = ApplicableModelsSections(infFile);
            foreach (var id in DeviceIdsBySpecificity(device))
            {
                foreach (var section in sections)
                {
                    var entry = section.ModelsEntries.FirstOrDefault(e => e != null && NamesId(e, id));
                    if (entry != null)
                    {
                        return (entry, section);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, $"Something went wrong while matching device \"{device?.DisplayName ?? "NULL"}\" with INF file \"{infFile?.InfFilePath ?? "NULL"}\"");
        }

        return (null, null);
    }

    private static bool NamesId(ModelsEntry entry, string id)
    {
        return string.Equals(entry.HardwareId?.ToString(), id, StringComparison.OrdinalIgnoreCase)
               || entry.CompatibleIds.Any(c => string.Equals(c, id, StringComparison.OrdinalIgnoreCase));
    }

    private static IEnumerable<string> DeviceIdsBySpecificity(IDevice device)
    {
        var compatibleIds = device switch
        {
            DisplayDevice display => display.CompatibleIds,
            MediaDevice media => media.CompatibleIds,
            _ => null,
        };

        return BySpecificity(device.HardwareIds).Concat(BySpecificity(compatibleIds));
    }

    private static IEnumerable<string> BySpecificity(IEnumerable<IIdentifier>? ids)
    {
        return (ids ?? Enumerable.Empty<IIdentifier>())
            .Select(i => i?.ToString())
            .Where(i => !string.IsNullOrEmpty(i))
            .Select(i => i!)
            .OrderByDescending(Specificity)
            .ThenByDescending(i => i.Split('&').Length)
            .ThenByDescending(i => i.Length);
    }

    private static int Specificity(string id)
    {
        var parts = id.Substring(id.IndexOf('\\') + 1).Split('&');
        return IdPartWeights.Where(w => parts.Any(p => p.StartsWith(w.Prefix, StringComparison.OrdinalIgnoreCase))).Sum(w => w.Weight);
    }

    private static List<ModelsSection> ApplicableModelsSections(IInfFile infFile)
    {
        return (infFile.ModelsSections ?? new List<ModelsSection>())
            .Where(s => s != null && AppliesToThisSystem(s))
            .OrderByDescending(s => s.TargetOsVersion != null)
            .ThenByDescending(RequiredVersion)
            .ToList();
    }

    private static bool AppliesToThisSystem(ModelsSection section)
    {
        var target = section.TargetOsVersion;
        if (target == null)
        {
            return true;
        }

        // TargetOSVersion strips the "NT" only where it is written in capitals.
        var architecture = target.CpuArchitecture ?? string.Empty;
        if (architecture.StartsWith(Constants.NTBasedSystem, StringComparison.OrdinalIgnoreCase))
        {
            architecture = architecture.Substring(Constants.NTBasedSystem.Length);
        }

        if (architecture.Length != 0 && !string.Equals(architecture, ThisArchitecture, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // The version parts describe Windows releases; elsewhere there is nothing to compare them with.
        if (!OperatingSystem.IsWindows())
        {
            return true;
        }

        var os = Environment.OSVersion.Version;
        return RequiredVersion(section) <= new Version(os.Major, os.Minor, os.Build);
    }

    private static Version RequiredVersion(ModelsSection section)
    {
        var target = section.TargetOsVersion;
        return new Version(ToNumber(target?.OSMajorVersion), ToNumber(target?.OSMinorVersion), ToNumber(target?.BuildNumber));
    }

    private static int ToNumber(string? part) => int.TryParse(part, out var n) ? n : 0;

    internal static string ThisArchitecture => RuntimeInformation.OSArchitecture switch
    {
        Architecture.X64 => "amd64",
        Architecture.X86 => "x86",
        Architecture.Arm64 => "arm64",
        Architecture.Arm => "arm",
        var other => other.ToString(),
    };
}
