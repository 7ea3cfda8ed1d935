/*
 * Gathers, for one device, the base and extension INF files it uses, the matching INF files found
 * in the driver store and the installer's matching INF files, with the first installer match
 * treated as best.
 */
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;

namespace Installer.Core.Models;

public class DeviceDataBundle
{
    public DeviceDataBundle(ICollection<IInfFile> matchingDriverStoreInfFile,
        ICollection<IInfFile> extensionInfsInUse,
        IInfFile driverInUseInf,
        IDevice device, ICollection<IInfFile> installerMatchingDrivers)
    {
        // No null checks are made here except for the device, so these assignments replace the
        // property initializers and a null collection argument stays null.
        MatchingDriverStoreInfFiles = matchingDriverStoreInfFile;
        ExtensionInfsUsedByDevice = extensionInfsInUse;
        BaseInfUsedByDevice = driverInUseInf;
        Device = device ?? throw new ArgumentNullException(nameof(device));
        AllMatchingInstallerInfs = installerMatchingDrivers;
    }

    // ReSharper disable once GrammarMistakeInComment
    // Null if not matched from driver store.
    public ICollection<IInfFile> MatchingDriverStoreInfFiles { get; set; } = new List<IInfFile>();
    public ICollection<IInfFile> AllMatchingInstallerInfs { get; set; } = new List<IInfFile>();
    public IInfFile BaseInfUsedByDevice { get; }
    public ICollection<IInfFile> ExtensionInfsUsedByDevice { get; }
    public IDevice Device { get; }
    /// <summary>
    /// Takes the first entry, so callers control the choice through the list's order. The result is
    /// null when the list is empty.
    /// </summary>
    public IInfFile? BestMatchingInstallerInf => AllMatchingInstallerInfs.FirstOrDefault();
}
