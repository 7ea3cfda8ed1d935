/*
 * The composition root of Installer.Core: registers every service, loader, selector and checker with
 * its interface, as one instance per container (the collectors cache what they read). Loaders that
 * are injected as a list run in the order they are registered here: the INF base loaders read the
 * Version section before the Manufacturer section and its Models sections; the display-device loaders
 * convert the hardware ids before the loaders that read them. The mode-switch views resolve to the
 * switches of the last successful parse.
 */
using Installer.Core.Models.InfFileApiModels.Sections.Models.Identifiers.Factory;
using Installer.Core.Services.AppRunner;
using Installer.Core.Services.AppStartupDefiner;
using Installer.Core.Services.Collectors.AppsCollector.AppInstallerVersionCollector;
using Installer.Core.Services.Collectors.AppsCollector.AppInstallerVersionCollector.Collectors;
using Installer.Core.Services.Collectors.AppsCollector.InstalledAppXPackageCollector;
using Installer.Core.Services.Collectors.AppsCollector.InstalledAppsCollector;
using Installer.Core.Services.Collectors.CommandLineArgsCollector;
using Installer.Core.Services.Collectors.DeviceBundleCollector;
using Installer.Core.Services.Collectors.DeviceCollector;
using Installer.Core.Services.Collectors.DriverCollector;
using Installer.Core.Services.Collectors.LanguageCollector;
using Installer.Core.Services.Collectors.MemoryDumpCollector;
using Installer.Core.Services.CommandLineArgsParser;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserCustomChecker.Abstractions;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserCustomChecker.Checkers;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;
using Installer.Core.Services.ConsoleManager;
using Installer.Core.Services.DeviceInfFileMatcher.CompatibilityValidator;
using Installer.Core.Services.DeviceInfFileMatcher.DriverStoreInfSelector;
using Installer.Core.Services.DeviceInfFileMatcher.InstallerInfSelector;
using Installer.Core.Services.DeviceInfFileMatcher.InstallerInfSelector.Selectors;
using Installer.Core.Services.GeneralHelpers.DirectoryHelpers.DirectoryCopier;
using Installer.Core.Services.GeneralHelpers.FileHelpers.FileSizeCounter;
using Installer.Core.Services.GeneralHelpers.FileHelpers.FileWrappers;
using Installer.Core.Services.GeneralHelpers.SystemHelpers;
using Installer.Core.Services.GeneralHelpers.TextHelpers.TextPositionMatcher;
using Installer.Core.Services.GeneralHelpers.TextHelpers.TextRemover;
using Installer.Core.Services.GeneralHelpers.TextHelpers.VersionParser;
using Installer.Core.Services.InstallationHelpers.InstallationStatusInformer;
using Installer.Core.Services.InstallationHelpers.PerformanceMeasurer;
using Installer.Core.Services.Locators.DriverCertificateLocator;
using Installer.Core.Services.Locators.DriverStoreLocator;
using Installer.Core.Services.Locators.ExtrasLocator;
using Installer.Core.Services.Locators.FileLocator;
using Installer.Core.Services.Locators.InstallerLocator;
using Installer.Core.Services.Locators.MupFileLocator;
using Installer.Core.Services.LoggingServices;
using Installer.Core.Services.MupHelpers.MupFileExistenceChecker;
using Installer.Core.Services.Readers.DevicesReader;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceDriverStoreLocator;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DeviceGenerationDeterminer;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.DevicePropertyLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.GfxDeviceTypeDefiner;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers.StringToIdentifierConverter;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader.Loaders;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.DisplayDeviceLoader.Loaders;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.MediaDeviceLoader;
using Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.MediaDeviceLoader.Loaders;
using Installer.Core.Services.Readers.Helpers.ManufacturerDefiner;
using Installer.Core.Services.Readers.InfFilesReader;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers.GfxPurposeDefiner;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers.IntelGfxDriverDefiner;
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
using Installer.Core.Services.Security.FileSystemAccessSecurityServices;
using Installer.Core.Services.Security.PathSecureLocationChecker;
using Installer.Core.Services.SpecialModeServices.DisplaySettingService;
using Installer.Core.Services.SystemHelpers.BitlockerStatusChecker;
using Installer.Core.Services.SystemHelpers.MediaPlayerExistenceChecker;
using Installer.Core.Services.SystemHelpers.ProcessorClockChecker;
using Installer.Core.Services.SystemHelpers.SystemDeterminer;
using Installer.Core.Services.SystemHelpers.TestSigningChecker;
using Installer.Core.WindowsApi.DbghelpApi;
using Installer.Core.WindowsApi.MsiApi;
using Microsoft.Extensions.DependencyInjection;
using InfBaseLoader = Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.InfFileBaseLoader.Loaders.IBaseLoader;
using InfLoader = Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.ILoader;
using InfDisplayLoader = Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.DisplayInfFileLoader.Loaders.IDisplayLoader;
using InfMediaLoader = Installer.Core.Services.Readers.InfFilesReader.InfFileLoader.Loaders.MediaInfFileLoader.Loaders.IMediaLoader;
using DeviceBaseLoader = Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.BaseDeviceLoader.Loaders.IBaseLoader;
using DeviceLoaderTarget = Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.ILoader;
using DeviceDisplayLoader = Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.DisplayDeviceLoader.Loaders.IDisplayLoader;
using DeviceMediaLoader = Installer.Core.Services.Readers.DevicesReader.DeviceLoader.Loaders.MediaDeviceLoader.Loaders.IMediaLoader;

namespace Installer.Core;

/// <summary>
/// The class is static so that AddInstallerCore can be an extension method on IServiceCollection,
/// and it keeps no state of its own.
/// </summary>
public static class CompositionRoot
{
    /// <summary>
    /// Every registration is added to the given collection, and that same collection is returned so
    /// calls can be chained. AddSingleton appends and never replaces, so calling this twice lists
    /// every list-injected loader and checker twice. For a single-instance request, the second copy
    /// of each registration is the one resolved.
    /// </summary>
    public static IServiceCollection AddInstallerCore(this IServiceCollection services)
    {
        // Command line and console.
        services.AddSingleton<IAppStartupTypeDefiner, AppStartupTypeDefiner>();
        // Order matters only among registrations of one service type. The container resolves
        // dependencies when an instance is first requested, so a service may be registered before
        // the services it takes.
        services.AddSingleton<ICommandLineArgsCollector, CommandLineArgsCollector>();
        services.AddSingleton<IArgsPreparer, ArgsPreparer>();
        // All five checkers share ICustomParserChecker. An IEnumerable<ICustomParserChecker> lists
        // them in this order, LanguageCustomChecker first. A request for a single
        // ICustomParserChecker yields the last one registered, UnknownArgsChecker.
        services.AddSingleton<ICustomParserChecker, LanguageCustomChecker>();
        services.AddSingleton<ICustomParserChecker, LogFileCustomChecker>();
        services.AddSingleton<ICustomParserChecker, MupModeCustomChecker>();
        services.AddSingleton<ICustomParserChecker, ResCodeCustomChecker>();
        // Because it is registered last, UnknownArgsChecker follows the four checkers for specific
        // switches in the enumerated list.
        services.AddSingleton<ICustomParserChecker, UnknownArgsChecker>();
        // The parser is a singleton, so within one container every ParsedSwitches read below comes
        // from this same parser instance.
        services.AddSingleton<IArgsParserService, ArgsParserService>();
        // The console manager is given a delegate instead of the switches. Each call of the
        // delegate reads ParsedSwitches from the parser singleton at that moment, so the manager
        // sees what ParsedSwitches holds when it asks, not what it held when the manager was
        // built.
        services.AddSingleton<IConsoleManager>(sp =>
            new Services.ConsoleManager.ConsoleManager(() => sp.GetRequiredService<IArgsParserService>().ParsedSwitches));
        // These mode views are transient, unlike the other registrations here: each resolution
        // runs the lambda again and reads ParsedSwitches anew. A singleton would keep the value
        // from its first resolution for the life of the container.
        services.AddTransient<IInstallerModeSwitches>(sp => sp.GetRequiredService<IArgsParserService>().ParsedSwitches);
        services.AddTransient<IPassiveModeSwitches>(sp => sp.GetRequiredService<IArgsParserService>().ParsedSwitches);
        // All eight mode views resolve to whatever ParsedSwitches returns when they are requested.
        // For these lambdas to compile, that value must convert to each of the eight interfaces.
        services.AddTransient<ISilentModeSwitches>(sp => sp.GetRequiredService<IArgsParserService>().ParsedSwitches);
        services.AddTransient<IMupModeSwitches>(sp => sp.GetRequiredService<IArgsParserService>().ParsedSwitches);
        services.AddTransient<IUninstallerModeSwitches>(sp => sp.GetRequiredService<IArgsParserService>().ParsedSwitches);
        services.AddTransient<IVersionOnlyModeSwitches>(sp => sp.GetRequiredService<IArgsParserService>().ParsedSwitches);
        services.AddTransient<IHelpModeSwitches>(sp => sp.GetRequiredService<IArgsParserService>().ParsedSwitches);
        services.AddTransient<ICreateMupModeSwitches>(sp => sp.GetRequiredService<IArgsParserService>().ParsedSwitches);
        services.AddSingleton<ILanguageCollector, LanguageCollector>();

        // Logging.
        services.AddSingleton<ILoggerFilesManager, LoggerFilesManager>();
        services.AddSingleton<IInstallationDetailsMessageConverter, InstallationDetailsMessageConverter>();
        // The concrete logger is registered as itself first. The two registrations below forward
        // to it, so IInstallationDetailsLogger and ILoggerSubject resolve to the very same
        // instance.
        services.AddSingleton<InstallationDetailsLogger>();
        // Mapping each interface straight to InstallationDetailsLogger with AddSingleton<TService,
        // TImplementation> would build a separate logger for each interface instead of sharing
        // this one.
        services.AddSingleton<IInstallationDetailsLogger>(sp => sp.GetRequiredService<InstallationDetailsLogger>());
        services.AddSingleton<ILoggerSubject>(sp => sp.GetRequiredService<InstallationDetailsLogger>());
        services.AddSingleton<IInstallationStatusInformer, InstallationStatusInformer>();
        // EventLogObserver is the only IInstallationStatusObserver registered, so an IEnumerable
        // of observers holds just this one entry.
        services.AddSingleton<IInstallationStatusObserver, EventLogObserver>();
        services.AddSingleton<IPerformanceMeasurer, PerformanceMeasurer>();

        // Locators and security.
        services.AddSingleton<IInstallerLocator, InstallerLocator>();
        services.AddSingleton<IExtrasLocator, ExtrasLocator>();
        services.AddSingleton<IMupFileLocator, MupFileLocator>();
        services.AddSingleton<IMupFileExistenceChecker, MupFileExistenceChecker>();
        services.AddSingleton<IDriverCertificateLocator, DriverCertificateLocator>();
        services.AddSingleton<IDriverStoreLocator, DriverStoreLocator>();
        services.AddSingleton<IFileLocator, FileLocator>();
        services.AddSingleton<IPathSecureLocationChecker, PathSecureLocationChecker>();
        services.AddSingleton<ISecuredDirectoryCreator, SecuredDirectoryCreator>();

        // INF files: readers, base loaders in the order they read, class loaders, factory.
        services.AddSingleton<IVersionSectionReader, VersionSectionReader>();
        services.AddSingleton<IManufacturerSectionReader, ManufacturerSectionReader>();
        services.AddSingleton<IModelsSectionsReader, ModelsSectionsReader>();
        services.AddSingleton<IDestinationDirsSectionReader, DestinationDirsSectionReader>();
        services.AddSingleton<IManufacturerDefiner, ManufacturerDefiner>();
        services.AddSingleton<IInfFileDesignDefiner, InfFileDesignDefiner>();
        services.AddSingleton<IGfxDriverDefiner, GfxDriverDefiner>();
        services.AddSingleton<IAudioDriverDefiner, AudioDriverDefiner>();
        services.AddSingleton<IGfxDchPurposeDefiner, GfxDchPurposeDefiner>();
        services.AddSingleton<IIntelGfxDriverDefiner, IntelGfxDriverDefiner>();
        // InfBaseLoader is the alias for the INF-side IBaseLoader. The device side has an
        // IBaseLoader of the same name in another namespace, hence the two aliases. These six keep
        // this order in an IEnumerable<InfBaseLoader>, and a loader inserted between two of them
        // runs between them.
        services.AddSingleton<InfBaseLoader, VersionSectionLoader>();
        services.AddSingleton<InfBaseLoader, ManufacturerSectionLoader>();
        services.AddSingleton<InfBaseLoader, ModelsSectionsLoader>();
        // ManufacturerLoader, InfFileDesignLoader and DestinationDirsSectionLoader come after the
        // three section loaders. Moving one of them up changes which loaders have already run when
        // it runs.
        services.AddSingleton<InfBaseLoader, ManufacturerLoader>();
        services.AddSingleton<InfBaseLoader, InfFileDesignLoader>();
        services.AddSingleton<InfBaseLoader, DestinationDirsSectionLoader>();
        // IInfFileBaseLoader is registered after its base loaders, though only same-type order
        // counts. The six-entry list is built when IInfFileBaseLoader is first resolved.
        services.AddSingleton<IInfFileBaseLoader, InfFileBaseLoader>();
        // In the display INF list, GfxDriverInfoLoader comes before GfxInfFilePurposeLoader.
        services.AddSingleton<InfDisplayLoader, GfxDriverInfoLoader>();
        services.AddSingleton<InfDisplayLoader, GfxInfFilePurposeLoader>();
        // AudioDriverInfoLoader is the only media loader on the INF side, so that list has one
        // entry.
        services.AddSingleton<InfMediaLoader, AudioDriverInfoLoader>();
        // Two class loaders share InfLoader, the display one before the media one. A consumer
        // taking InfLoader as a list gets both in that order.
        services.AddSingleton<InfLoader, DisplayInfFileLoader>();
        services.AddSingleton<InfLoader, MediaInfFileLoader>();
        services.AddSingleton<IInfFileLoader, InfFileLoader>();
        services.AddSingleton<IInfFileFactory, InfFileFactory>();

        // Devices: property access, base loaders, class loaders, factory.
        services.AddSingleton<IDevicePropertyGetter, DevicePropertyGetter>();
        services.AddSingleton<IIdentifierFactory, IdentifierFactory>();
        services.AddSingleton<IStringToIdentifierConverter, StringToIdentifierConverter>();
        services.AddSingleton<IDeviceDriverStoreLocator, DeviceDriverStoreLocator>();
        services.AddSingleton<IGfxDeviceTypeDefiner, GfxDeviceTypeDefiner>();
        // HardwareIdsLoader is first in the enumerated device base list, so it runs before the
        // other five base loaders.
        services.AddSingleton<DeviceBaseLoader, HardwareIdsLoader>();
        services.AddSingleton<DeviceBaseLoader, DisplayNameLoader>();
        services.AddSingleton<DeviceBaseLoader, SimplePropertiesLoader>();
        services.AddSingleton<DeviceBaseLoader, DeviceProblemCodeLoader>();
        services.AddSingleton<DeviceBaseLoader, DriverStoreLocationPathLoader>();
        services.AddSingleton<DeviceBaseLoader, ExtendedConfigurationIdsLoader>();
        services.AddSingleton<IBaseDeviceLoader, BaseDeviceLoader>();
        // In the display device list, GfxHardwareIdsLoader and GfxCompatibleIdsLoader come before
        // GfxMatchingDeviceIdLoader, GfxDeviceTypeLoader and GfxWorkstationTypeLoader.
        services.AddSingleton<DeviceDisplayLoader, GfxHardwareIdsLoader>();
        services.AddSingleton<DeviceDisplayLoader, GfxCompatibleIdsLoader>();
        services.AddSingleton<DeviceDisplayLoader, GfxMatchingDeviceIdLoader>();
        services.AddSingleton<DeviceDisplayLoader, GfxDeviceTypeLoader>();
        services.AddSingleton<DeviceDisplayLoader, GfxWorkstationTypeLoader>();
        // The media device list has three entries: hardware ids, compatible ids, then the matching
        // device id.
        services.AddSingleton<DeviceMediaLoader, MediaHardwareIdsLoader>();
        services.AddSingleton<DeviceMediaLoader, MediaCompatibleIdsLoader>();
        services.AddSingleton<DeviceMediaLoader, MediaMatchingDeviceIdLoader>();
        // This DisplayDeviceLoader is written with its full namespace because that namespace is
        // not imported above. MediaDeviceLoader's namespace is imported, so it goes unqualified.
        services.AddSingleton<DeviceLoaderTarget, Services.Readers.DevicesReader.DeviceLoader.Loaders.DisplayDeviceLoader.DisplayDeviceLoader>();
        services.AddSingleton<DeviceLoaderTarget, MediaDeviceLoader>();
        // DeviceLoader is registered after the two DeviceLoaderTarget entries, which list display
        // before media.
        services.AddSingleton<IDeviceLoader, DeviceLoader>();
        services.AddSingleton<IDeviceFactory, DeviceFactory>();
        services.AddSingleton<IDeviceGenerationDeterminer, DeviceGenerationDeterminer>();

        // Collectors and matching.
        services.AddSingleton<IInstallerDriverCollector, InstallerDriverCollector>();
        services.AddSingleton<IDriverStoreDriverCollector, DriverStoreDriverCollector>();
        services.AddSingleton<IDevicesCollector, DevicesCollector>();
        services.AddSingleton<IDeviceDetailsPreparer, DeviceDetailsPreparer>();
        services.AddSingleton<ICompatibilityValidationManager, CompatibilityValidationManager>();
        services.AddSingleton<IDriverStoreInfFileSelector, DriverStoreInfFileSelector>();
        // MediaClassSelector is the only IClassSelector registered, so an
        // IEnumerable<IClassSelector> holds just this entry. GeneralClassSelector sits under its
        // own interface and is not part of that list.
        services.AddSingleton<IClassSelector, MediaClassSelector>();
        services.AddSingleton<IGeneralClassSelector, GeneralClassSelector>();
        services.AddSingleton<IInstallerInfSelector, InstallerInfSelector>();
        services.AddSingleton<IDeviceBundleCollector, DeviceBundleCollector>();
        services.AddSingleton<IDeviceBundleDetailsPreparer, DeviceBundleDetailsPreparer>();
        services.AddSingleton<IInstalledAppsCollector, InstalledAppsCollector>();
        services.AddSingleton<IAppXPackageCollector, AppXPackageCollector>();
        services.AddSingleton<IMsiApi, MsiApi>();
        // MsiInstallerVersionCollector is the only IVersionCollector. GeneralFileVersionCollector
        // is registered under a separate interface, so it never appears among IVersionCollector
        // entries.
        services.AddSingleton<IVersionCollector, MsiInstallerVersionCollector>();
        services.AddSingleton<IGeneralFileVersionCollector, GeneralFileVersionCollector>();
        services.AddSingleton<IAppInstallerVersionCollector, AppInstallerVersionCollector>();
        services.AddSingleton<IDbhelpApi, DbghelpApi>();
        services.AddSingleton<IMemoryDumpCollector, MemoryDumpCollector>();

        // Display mode and system probes (Windows APIs).
        services.AddSingleton<IDisplaySettingReader, DisplaySettingReader>();
        services.AddSingleton<IDisplaySettingValidator, DisplaySettingValidator>();
        services.AddSingleton<IDisplaySettingDecoder, DisplaySettingDecoder>();
        services.AddSingleton<IDisplayResolutionSetter, DisplayResolutionSetter>();
        // Each system probe is its own service type with one implementation, so none of them is
        // part of an enumerated list.
        services.AddSingleton<IBitlockerStatusChecker, BitlockerStatusChecker>();
        services.AddSingleton<IMediaPlayerExistenceChecker, MediaPlayerExistenceChecker>();
        services.AddSingleton<IProcessorClockChecker, ProcessorClockChecker>();
        services.AddSingleton<ISystemDeterminer, SystemDeterminer>();
        services.AddSingleton<ITestSigningChecker, TestSigningChecker>();

        // General helpers.
        services.AddSingleton<IAppRunner, AppRunner>();
        services.AddSingleton<IProcessWrappers, ProcessWrappers>();
        services.AddSingleton<IFileWrappers, FileWrappers>();
        services.AddSingleton<IDirectoryCopier, DirectoryCopier>();
        services.AddSingleton<IFileSizeCounter, FileSizeCounter>();
        services.AddSingleton<ITextRemover, TextRemover>();
        services.AddSingleton<ITextPositionMatcher, TextPositionMatcher>();
        services.AddSingleton<IVersionParser, VersionParser>();

        // This is the same collection that came in, now holding every registration above.
        return services;
    }
}
