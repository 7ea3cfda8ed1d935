/*
 * Names a DDInstall section that adds nothing to the shared DDInstallSectionBase behaviour.
 */
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;

namespace Installer.Core.Models.InfFileApiModels.Sections.DDInstall
{
    public class DDInstallGeneralSection(InfFileInfoSet infFileInfo, string sectionName) : DDInstallSectionBase(infFileInfo, sectionName)
    {
    }
}
