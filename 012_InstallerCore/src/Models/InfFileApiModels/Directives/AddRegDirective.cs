/*
 * Resolves the section names listed on an AddReg directive into AddRegistrySection objects for the
 * INF file held in InfFileInfoSet. Condition picks matching directives, and AddRegistrySections
 * builds its list on first read by calling GetAddRegistrySections.
 */
using Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Registry.AddRegistry;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using static Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers.InfFileSectionReader;

namespace Installer.Core.Models.InfFileApiModels.Directives;

public sealed class AddRegDirective
{
    private readonly DirectiveBase _directiveBase;
    private readonly InfFileInfoSet _infFileInfo;
    private ICollection<AddRegistrySection> _addRegistrySections = new List<AddRegistrySection>();

    public AddRegDirective(DirectiveBase directiveBase, InfFileInfoSet infFileInfo)
    {
        _directiveBase = directiveBase;
        _infFileInfo = infFileInfo;
    }

    /// <summary>
    /// Matches only the exact, case-sensitive key AddReg with at least one value; when Values is
    /// null, null &gt; 0 is false, so the directive is rejected rather than throwing.
    /// </summary>
    public static Predicate<DirectiveBase> Condition =>
        dir => dir.Key == Constants.AddRegDirectiveKey && dir.Values?.Count > 0;

    public ICollection<AddRegistrySection> AddRegistrySections
    {
        get
        {
            // The list is rebuilt whenever the cache is null, empty or holds only null entries, so
            // an empty result is not kept and each read looks the sections up again.
            if (_addRegistrySections is null or {Count: 0} ||
                _addRegistrySections.All(sec => sec is null))
                _addRegistrySections = GetAddRegistrySections();

            return _addRegistrySections;
        }
    }

    private ICollection<AddRegistrySection> GetAddRegistrySections()
    {
        try
        {
            // Each directive value is treated as a section name, and names whose lookup returns
            // null are dropped before wrapping. A null base or null Values gives an empty list,
            // and an exception is logged and also gives an empty list.
            return _directiveBase?.Values
                ?.ToList()
                .Select(name => GetInfSectionData(_infFileInfo, name))
                .Where(sec => sec is not null)
                .ToList()
                .Select(sec => new AddRegistrySection(sec!))
                .Where(file => file is not null)
                .ToList() ?? new List<AddRegistrySection>();
        }
        catch (Exception e)
        {
            Logger.Exception(e, "Something went wrong while getting AddRegistry sections.");
        }

        return new List<AddRegistrySection>();
    }
}
