/*
 * Covers the factory's filtering rules and some less common fields. Of several .inf files, only
 * the media INF that passes the provider check and parses as an INF comes back, typed by its
 * class. Other tests read DelService names, the ExtensionId of an extension INF, and a section
 * read through an InfFileInfoSet after it is disposed. The INF text and helpers come from
 * InfFactoryTests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Models.InfFileApiModels.Sections.DDInstall;
using Installer.Core.Models.InfFileApiModels.Sections.Version;
using Installer.Core.Services.Readers.InfFilesReader.InfFileHelpers;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Xunit;
using static InstallerCoreInf.Tests.InfFactoryTests;

namespace InstallerCoreInf.Tests;

public class InfRulesTests
{
    /// <summary>
    /// A media INF with a lower-case signature and no blank lines between sections.
    /// </summary>
    private const string MediaInf = """
        [Version]
        Signature = "$Windows NT$"
        Class     = MEDIA
        ClassGuid = {4d36e96c-e325-11ce-bfc1-08002be10318}
        Provider  = %Intel%
        DriverVer = 05/12/2026,10.29.0.12345
        [Manufacturer]
        %Intel% = Intel, NTamd64
        [Intel.NTamd64]
        %Codec% = IntcAud, HDAUDIO\FUNC_01&VEN_8086&DEV_2812
        [IntcAud.NTamd64]
        CopyFiles = AudFiles
        [AudFiles]
        IntcDAud.sys
        [Strings]
        Intel = "Intel(R) Corporation"
        Codec = "Intel(R) Display Audio"
        """;

    [Fact]
    public async Task Factory_KeepsIntelInfsByClass_AndLeavesOutTheRest()
    {
        var dir = NewDir();
        var media = Write(dir, "IntcDAud.inf", MediaInf);
        // The same INF with a literal provider name in place of the %Intel% token.
        var other = Write(dir, "other.inf", MediaInf.Replace("%Intel%", "Contoso"));
        // Files named .inf that are plain text or arbitrary bytes must be skipped without failing
        // the whole call.
        var text = Write(dir, "notes.inf", "These are notes, not an INF file.\n");
        var binary = Path.Combine(dir, "blob.inf");
        File.WriteAllBytes(binary, Enumerable.Range(0, 512).Select(i => (byte)i).ToArray());

        var files = await CreateFactory().CreateInfFilesFromPathsAsync(new[] { media, other, text, binary });

        // Only the media INF survives, and its class makes it a MediaInfFile.
        var inf = Assert.IsType<MediaInfFile>(Assert.Single(files));
        Assert.Equal(media, inf.InfFilePath);
        Assert.True(inf.IsIntelAudioDriver);
    }

    [Fact]
    public async Task ServiceDirectives_ReadTheirOwnFields()
    {
        var path = Write(NewDir(), "iigd_dch.inf", DisplayInf);
        var inf = await CreateFactory().CreateInfFileAsync(path);

        // The TGL entry is picked by its install section name, and its .Services section by type.
        var services = inf.ModelsSections.SelectMany(m => m.ModelsEntries).First(e => e.InstallSectionName == "iTGL_w10")
            .DdInstallSections.OfType<DDInstallServicesSection>().Single();

        // LoadOrderGroup is read from igfx_Service_Inst, the section that the AddService line
        // names.
        Assert.Equal("Video", services.AddServices.Single().ServiceInstallSection.LoadOrderGroup);
        // DelService names come in file order whether or not a flags field follows the name.
        Assert.Equal(new[] { "igfxold", "igfxlegacy" }, services.DelServices.Select(s => s.ServiceName));
    }

    [Fact]
    public async Task ExtensionInf_GivesItsExtensionId()
    {
        // An INF made of a [Version] section only is enough for the factory to type it by class.
        var path = Write(NewDir(), "iigd_ext.inf", """
            [Version]
            Signature   = "$WINDOWS NT$"
            Class       = Extension
            ClassGuid   = {e2f84ce7-8efa-411c-aa69-97454ca4cb57}
            Provider    = Intel Corporation
            ExtensionId = {5d0b3b4f-2f6e-4b2e-9c3a-0d6f0c7f5a11}
            DriverVer   = 09/03/2026,32.0.101.7092
            """);

        var inf = Assert.IsType<ExtensionInfFile>(await CreateFactory().CreateInfFileAsync(path));

        Assert.Equal("{5d0b3b4f-2f6e-4b2e-9c3a-0d6f0c7f5a11}", inf.VersionSection.ExtensionId);
    }

    [Fact]
    public void InfFileInfoSet_AfterDispose_OpensTheFileAgain()
    {
        var set = new InfFileInfoSet(Write(NewDir(), "IntcDAud.inf", MediaInf));
        set.Dispose();

        // The section is still read after Dispose, so the set opens the file again when asked.
        Assert.Equal("MEDIA", new VersionSection(InfFileSectionReader.GetInfSectionData(set, "Version")).Class);
    }
}
