/*
 * Turns INF file paths, or already opened InfFileInfoSet objects, into typed IInfFile models. The
 * Version section's ClassGuid is mapped through DeviceFactory.DeviceSetupClassesDefinitions to a
 * setup class type, which picks a constructor from InfFileCreationDefinitions, with GeneralInfFile
 * as the fallback. Each new model gets its InfFileInfoSet and is then filled by the injected
 * IInfFileLoader. Creation failures are logged and come back as null rather than as exceptions.
 */
using System.Collections.Concurrent;
using Installer.Core.Helpers;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfFileApiModels.Sections.Version;
using Installer.Core.Services.Readers.DevicesReader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Services.Readers.InfFilesReader.InfFileLoader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Services.Readers.InfFilesReader;

public class InfFileFactory : IInfFileFactory
{
    private readonly IInfFileLoader _infFileLoader;

    public InfFileFactory(IInfFileLoader infFileLoader)
    {
        _infFileLoader = infFileLoader;
    }

    /// <summary>
    /// Creates all files concurrently. ConcurrentBag accepts adds from tasks that may resume on
    /// different thread-pool threads after ConfigureAwait(false). Only models with
    /// IsIntelManufacturer set are kept, in no fixed order, and an empty input gives an empty list.
    /// </summary>
    public async Task<ICollection<IInfFile>> CreateInfFilesFromPathsAsync(IEnumerable<string> infFilePaths)
    {
        var driverInfFiles = new ConcurrentBag<IInfFile>();

        await Task
            .WhenAll(
                infFilePaths.Select(async path =>
                {
                    var infFile = await CreateInfFileAsync(path).ConfigureAwait(false);
                    if (infFile != null && infFile.IsIntelManufacturer)
                    {
                        driverInfFiles.Add(infFile); 
                    }
                    else
                    {
                        // Rejected models are not returned, so their InfFileInfoSet is disposed
                        // here.
                        infFile?.InfFileInfoSet?.Dispose();
                    }
                }))
            .ConfigureAwait(false);
        
        return driverInfFiles.ToList();
    }

    /// <summary>
    /// Failures land in the catch below, which disposes any opened info set, logs the path and
    /// returns null. These include the invalid-path throw and loading errors that InfFileLoader
    /// rethrows.
    /// </summary>
    public async Task<IInfFile?> CreateInfFileAsync(string infFilePath)
    {
        InfFileInfoSet? infInfoSet = null;
        try
        {
            if (!IsInfFile(infFilePath))
            {
                throw new InvalidOperationException("The specified infFilePath is not valid INF file.");
            }

            // Task.Run moves the opening of the info set to the thread pool, which frees the
            // awaiting caller's thread.
            infInfoSet = await Task
                .Run(() => new InfFileInfoSet(infFilePath))
                .ConfigureAwait(false);

            var infFileCreationFunc = await GetInfFileCreationFuncAsync(infInfoSet).ConfigureAwait(false);
            
            var infFile = infFileCreationFunc();

            if (infFile == null)
            {
                return null;
            }
            
            // This must come before Load, because the loaders read every section through
            // InfFileInfoSet and InfFilePath derives from it.
            infFile.InfFileInfoSet = infInfoSet;
            _infFileLoader.Load(infFile);
            return infFile;
        }
        catch (Exception ex)
        {
            infInfoSet?.Dispose();
            Logger.Exception(ex,
                $"Something went wrong while creating INF file using inf file path. InfFilePath =\"{infFilePath ?? "NULL"}\".");
        }

        return null;
    }

    /// <summary>
    /// This overload follows the same flow as the path overload, but the caller owns the supplied
    /// info set, and it is not disposed when creation fails.
    /// </summary>
    public async Task<IInfFile?> CreateInfFileAsync(InfFileInfoSet infFileInfo)
    {
        try
        {
            if (infFileInfo == null)
            {
                throw new ArgumentNullException(nameof(infFileInfo));
            }

            var infFileCreationFunc = await GetInfFileCreationFuncAsync(infFileInfo).ConfigureAwait(false);
            
            var infFile = infFileCreationFunc();

            if (infFile == null)
            {
                return null;
            }
            
            infFile.InfFileInfoSet = infFileInfo;
            _infFileLoader.Load(infFile);
            return infFile;
        }
        catch (Exception ex)
        {
            Logger.Exception(ex,
                $"Something went wrong while creating INF file using {nameof(InfFileInfoSet)}. InfFilePath = \"{infFileInfo?.InfFilePath ?? "NULL"}\".");
        }

        return null;
    }
    
    /// <summary>
    /// The &amp;&amp; chain short-circuits, so a null path never reaches the extension check, and
    /// File.Exists only sees paths that passed IsCorrectExtenstion.
    /// </summary>
    private static Func<string, bool> Conditions => path =>
        path != null && path.IsCorrectExtenstion(Constants.InfFileExtension) && File.Exists(path);

    /// <summary>
    /// Any exception thrown by the checks is logged and reported as false.
    /// </summary>
    private static bool IsInfFile(string infFilePath)
    {
        try
        {
            return Conditions(infFilePath);
        }
        catch (Exception ex)
        {
            Logger.Exception(ex);
        }

        return false;
    }
    
    /// <summary>
    /// For example, a ClassGuid that DeviceSetupClassesDefinitions maps to Display yields the
    /// DisplayInfFile constructor. An empty ClassGuid becomes Guid.Empty. An unmapped GUID, or a
    /// type with no entry below, falls back to GeneralInfFile. A malformed GUID string makes new
    /// Guid throw FormatException, which the calling CreateInfFileAsync catches.
    /// </summary>
    private static async Task<Func<IInfFile>> GetInfFileCreationFuncAsync(
        InfFileInfoSet infInfoSet)
    {
        var versionSection = new VersionSection(await Task.Run(() => InfFileSectionReader
                .GetInfSectionData(infInfoSet, Models.InfFileApiModels.Sections.Constants.VersionSectionName, true))
            .ConfigureAwait(false));

        var classGuid = string.IsNullOrEmpty(versionSection.ClassGuid) ? Guid.Empty : new Guid(versionSection.ClassGuid);

        if (!DeviceFactory.DeviceSetupClassesDefinitions.ContainsKey(classGuid))
        {
            return DefaultInfFileCreationDefinition;
        }

        var type = DeviceFactory.DeviceSetupClassesDefinitions[classGuid];

        if (!InfFileCreationDefinitions.ContainsKey(type))
        {
            Logger.Warning(
                $"The specified INF file is not supported by installer. InfFilePath = \"{infInfoSet.InfFilePath ?? "NULL"}\", Guid = \"{classGuid.ToString() ?? "NULL"}\".");
            return DefaultInfFileCreationDefinition;
        }

        return InfFileCreationDefinitions[type];
    }
    
    /// <summary>
    /// This must stay declared above InfFileCreationDefinitions. Static field initializers run in
    /// textual order, so otherwise the Unknown entry would capture null.
    /// </summary>
    private static readonly Func<IInfFile> DefaultInfFileCreationDefinition = () => new GeneralInfFile();
    private static readonly IDictionary<DeviceSetupClassType, Func<IInfFile>> InfFileCreationDefinitions =
        new Dictionary<DeviceSetupClassType, Func<IInfFile>>
        {
            { DeviceSetupClassType.Display, () => new DisplayInfFile() },
            { DeviceSetupClassType.Extension, () => new ExtensionInfFile() },
            { DeviceSetupClassType.Media, () => new MediaInfFile() },
            { DeviceSetupClassType.SoftwareComponent, () => new SoftwareComponentInfFile() },
            { DeviceSetupClassType.USBDevice, () => new UsbDeviceInfFile() },
            { DeviceSetupClassType.System, () => new SystemInfFile() },
            { DeviceSetupClassType.Unknown, DefaultInfFileCreationDefinition }
        };
}
