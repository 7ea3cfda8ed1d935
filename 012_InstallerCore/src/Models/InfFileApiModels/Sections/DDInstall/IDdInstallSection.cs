/*
 * One DDInstall section: its name, its kind (Main, HW, Services and so on), its INF file and its
 * parsed section data.
 */
using Installer.Core.Models.Enums;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;

namespace Installer.Core.Models.InfFileApiModels.Sections.DDInstall;

public interface IDdInstallSection
{
    string SectionName { get; }
    DDInstallSectionType DDInstallSectionType { get; }
    InfFileInfoSet InfFileInfo { get; }
    SectionBase SectionBase { get; }
}
