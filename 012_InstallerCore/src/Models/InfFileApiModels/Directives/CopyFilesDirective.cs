/*
 * Reads a CopyFiles directive either as a single file beside the INF file or as a list of
 * CopyFilesSection objects. SetProperties decides which on construction. It runs again whenever
 * FileName is still null or CopyFilesSections is empty, and each run fills only one of the two.
 */
using Installer.Core.Helpers;
using Installer.Core.Models.InfFileApiModels.Sections;
using Installer.Core.Models.InfFileApiModels.Sections.DirectivesSections.Files.CopyFiles;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers.InfFileSectionReader;

namespace Installer.Core.Models.InfFileApiModels.Directives;

public class CopyFilesDirective
{
    private readonly DirectiveBase _directiveBase;
    private readonly InfFileInfoSet _infFileInfo;
    private string? _fileName;
    private ICollection<CopyFilesSection> _copyFilesSections = new List<CopyFilesSection>();

    public CopyFilesDirective(DirectiveBase directiveBase, InfFileInfoSet infFileInfo)
    {
        _directiveBase = directiveBase;
        _infFileInfo = infFileInfo;
        SetProperties();
    }

    public static Predicate<DirectiveBase> Condition =>
        dir => dir.Key == Constants.CopyFilesDirectiveKey && dir.Values.Count > 0;

    public string FileName
    {
        get
        {
            // In section mode _fileName stays null, so every read repeats the file-system check.
            if (_fileName is null) SetProperties();

            return _fileName ?? string.Empty;
        }
    }

    public ICollection<CopyFilesSection> CopyFilesSections
    {
        get
        {
            if (_copyFilesSections is null or {Count: 0}) SetProperties();

            return _copyFilesSections ?? new List<CopyFilesSection>();
        }
    }

    private void SetProperties()
    {
        // The named file is searched for in the INF file's directory; a null directory becomes an
        // empty path.
        var installInfFilePath = Path.GetDirectoryName(_infFileInfo.InfFilePath) ?? string.Empty;
        var fileOrSectionName = _directiveBase.ValuesInString ?? string.Empty;

        // When PathsManagementHelpers reports a file for the whole value text, the first value
        // becomes FileName and the sections are left as they were.
        if (PathsManagementHelpers.IsFileWithoutExtensionExists(installInfFilePath, fileOrSectionName))
        {
            _fileName = _directiveBase.Values.ElementAtOrDefault(0);

            return;
        }

        var sectionNames = _directiveBase
            ?.Values
            ?.Where(val => !string.IsNullOrEmpty(val)).ToList() ?? new List<string>();

        // Drops lookups that are null or equal to a fresh SectionBase carrying only the same name.
        var sections = sectionNames
            ?.Select(name => GetInfSectionData(_infFileInfo, name))
            .Where(sec => sec is not null && !sec.Equals(new SectionBase {SectionName = sec.SectionName}))
            .ToList();

        _copyFilesSections = sections
            ?.Select(sec => new CopyFilesSection(sec!))
            .Where(file => file is not null)
            .ToList() ?? new List<CopyFilesSection>();
    }
}
