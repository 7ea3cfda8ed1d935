/*
 * Wraps one models section of an INF file. Each of its directives becomes a ModelsEntry that
 * shares the same file info, and the target OS decoration is read from the section name. Both are
 * computed lazily on first access and then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Models.InfFileApiModels.Directives;
using Installer.Core.Models.InfFileApiModels.Sections.Manufacturer;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.InfFileApiModels.Sections.Models;

public class ModelsSection
{
    private readonly SectionBase _sectionBase;
    private readonly InfFileInfoSet _infFileInfo;
    
    private string _sectionName = null!;
    private TargetOSVersion _targetOs = null!;
    private ICollection<ModelsEntry> _modelsEntries = new List<ModelsEntry>();

    public ModelsSection(SectionBase sectionBase, InfFileInfoSet infFileInfo)
    {
        _sectionBase = sectionBase;
        _infFileInfo = infFileInfo;
    }

    public virtual string SectionName => _sectionName ??= _sectionBase.SectionName;

    public TargetOSVersion TargetOsVersion
    {
        get
        {
            if (_targetOs != null) return _targetOs;
            // Everything after the first dot is the decoration, so "Devices.NTamd64" gives
            // "NTamd64". A name without a dot gives null, which is not cached and is recomputed on
            // each read.
            var dotIndex = SectionName.IndexOf(".", StringComparison.InvariantCulture);

            switch (dotIndex)
            {
                case -1:
                    _targetOs = null!;
                    return null!;
                default:
                    var scope = SectionName.Substring(dotIndex + 1, SectionName.Length - dotIndex - 1);
                    if (_targetOs == null)
                    {
                        _targetOs = new TargetOSVersion(scope);
                    }
                                
                    break;
            }

            return _targetOs;
        }
    }

    public virtual ICollection<ModelsEntry> ModelsEntries
    {
        get
        {
            // A null, empty or all-null collection is rebuilt on each read, so a section with no
            // directives is rescanned every time.
            if (_modelsEntries == null 
                || _modelsEntries.Count == 0 
                || _modelsEntries.All(ent => ent == null))
            {
                _modelsEntries = GetModelsEntries();
            }

            return _modelsEntries;
        }
    }

    private ICollection<ModelsEntry> GetModelsEntries()
    {
        try
        {
            return _sectionBase.Directives?
                .Select(dir => new ModelsEntry(dir, _infFileInfo))
                .Where(ent => ent != null)!
                .ToList()
                   ?? new List<ModelsEntry>();
        }
        catch (Exception ex)
        {
            // Any exception while building entries is logged and swallowed, and the caller gets an
            // empty list.
            Logger.Exception(ex);
        }

        return new List<ModelsEntry>();
    }
}
