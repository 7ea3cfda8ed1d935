/*
 * Resolves the section names on a BitReg directive into BitRegistrySection objects. The list is
 * built on the first read of BitRegistrySections and kept while it is non-empty.
 */
using Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Registry.BitRegistry;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using static Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers.InfFileSectionReader;

namespace Installer.Core.Models.InfFileApiModels.Directives;

public class BitRegDirective
{
    private readonly DirectiveBase _directiveBase;
    private readonly InfFileInfoSet _infFileInfo;
    private ICollection<BitRegistrySection> _bitRegistrySections = new List<BitRegistrySection>();

    public BitRegDirective(DirectiveBase directiveBase, InfFileInfoSet infFileInfo)
    {
        _directiveBase = directiveBase;
        _infFileInfo = infFileInfo;
    }

    /// <summary>
    /// Matches the key BitReg with an ordinal, case-sensitive comparison; unlike AddReg, it does
    /// not require any values.
    /// </summary>
    public static Predicate<DirectiveBase> Condition =>
        dir => !string.IsNullOrEmpty(dir.Key) && (dir.Key?.Equals(Constants.BitRegDirectiveKey) ?? false);

    public ICollection<BitRegistrySection> BitRegistrySections
    {
        get
        {
            // A null, empty or all-null cache triggers another lookup, so an empty result is
            // recomputed on every read.
            if (_bitRegistrySections is null or {Count: 0} ||
                _bitRegistrySections.All(sec => sec is null))
                _bitRegistrySections = GetBitRegistrySections();

            return _bitRegistrySections;
        }
    }

    private ICollection<BitRegistrySection> GetBitRegistrySections()
    {
        try
        {
            // Every value is looked up as a section and wrapped. A null Values gives an empty
            // list, and any exception is logged and also gives an empty list.
            return _directiveBase.Values
                ?.Select(name => GetInfSectionData(_infFileInfo, name))
                .ToList()
                .Select(sec => new BitRegistrySection(sec!))
                .Where(file => file is not null)
                .ToList() ?? new List<BitRegistrySection>();
        }
        catch (Exception e)
        {
            Logger.Exception(e);
        }

        return new List<BitRegistrySection>();
    }
}
