/*
 * Reads an AddService directive's values by position: 0 is the service name, 1 the flags, 2 the
 * install section name, 3 the event log install section, 4 the event log type and 5 the event
 * name. Each property reads its value on first access and caches it with ??=, so a null result is
 * looked up again on the next read. The install section name is resolved into a
 * ServiceInstallSection that shares the same InfFileInfoSet.
 */
using Installer.Core.Models.InfFileApiModels.Sections;
using Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;
using System;
using System.Linq;
using static Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers.InfFileSectionReader;
using static Installer.Core.Models.InfFileApiModels.Sections.Constants;

namespace Installer.Core.Models.InfFileApiModels.Directives;

public class AddServiceDirective
{
    private readonly DirectiveBase _directiveBase;
    private readonly InfFileInfoSet _infFileInfo;
    private string? _serviceName;
    private int? _flags;
    private ServiceInstallSection? _serviceInstallSection;
    private string? _eventLogInstallSection;
    private string? _eventLogType;
    private string? _eventName;

    public AddServiceDirective(DirectiveBase directiveBase, InfFileInfoSet infFileInfo)
    {
        _directiveBase = directiveBase;
        _infFileInfo = infFileInfo;
    }

    /// <summary>
    /// Requires more than two values, that is at least name, flags and install section; a null
    /// directive fails through ?. instead of throwing.
    /// </summary>
    public static Predicate<DirectiveBase> Condition =>
        dir => dir?.Key == Constants.AddServiceDirectiveKey && dir?.Values?.Count > 2;

    public string? ServiceName => _serviceName ??= _directiveBase?.Values?.ElementAtOrDefault(0);

    public int? Flags
    {
        get
        {
            if (_flags.HasValue) return _flags;

            var stringFlags = _directiveBase.Values?.ElementAtOrDefault(1);

            // A missing or empty flags value gives null, and that null is not cached.
            if (string.IsNullOrEmpty(stringFlags)) return _flags = null;

            // The text is parsed in the base PrefixedNumberBase, and text that Convert.ToInt32
            // cannot read in that base throws out of the getter.
            _flags = Convert.ToInt32(stringFlags, PrefixedNumberBase);

            return _flags;
        }
    }

    public ServiceInstallSection? ServiceInstallSection => _serviceInstallSection ??= GetServiceInstallSection();

    public string? EventLogInstallSection =>
        _eventLogInstallSection ??= _directiveBase.Values?.ElementAtOrDefault(3);

    public string? EventLogType => _eventLogType ??= _directiveBase?.Values?.ElementAtOrDefault(4);

    public string? EventName => _eventName ??= _directiveBase?.Values?.ElementAtOrDefault(5);

    private ServiceInstallSection? GetServiceInstallSection()
    {
        try
        {
            // Despite the local's name, index 2 holds the install section name, and an empty value
            // means there is no section.
            var serviceName = _directiveBase?.Values?.ElementAtOrDefault(2);

            if (string.IsNullOrEmpty(serviceName)) return null;

            var serviceInstallSectionBase = GetInfSectionData(_infFileInfo, serviceName, true);

            var serviceInstallSection = new ServiceInstallSection(serviceInstallSectionBase, _infFileInfo);

            return serviceInstallSection;
        }
        catch (Exception e)
        {
            // Failures are logged with the service name from index 0 and give null.
            Logger.Exception(e,
                $"Something went wrong while getting \"ServiceInstall\" section. Service name = \"{ServiceName ?? "NULL"}\".");
        }

        return null;
    }
}
