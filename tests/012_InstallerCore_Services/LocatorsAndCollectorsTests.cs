/*
 * Checks locators and collectors over a Root temp folder that holds a package/ folder. The
 * installer driver collector searches deeper only when mup.xml is present. The extras and
 * shader-binary folders are found only when they exist, and the catalog file named by CatalogFile
 * only once it is written. Other tests cover which paths the location checker accepts and how the
 * app installer version collector treats plain and .msi files.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Services.Collectors.AppsCollector.AppInstallerVersionCollector;
using Installer.Core.Services.Collectors.DriverCollector;
using Installer.Core.Services.Locators.DriverCertificateLocator;
using Installer.Core.Services.Locators.ExtrasLocator;
using Installer.Core.Services.Locators.MupFileLocator;
using Installer.Core.Services.Readers.InfFilesReader;
using Installer.Core.Services.Security.PathSecureLocationChecker;
using Xunit;

namespace InstallerCoreServices.Tests;

public class LocatorsAndCollectorsTests
{
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task InstallerDriverCollector_FindsThePackageInfs_FiveFoldersDeepOnlyWithMupXml(bool withMup)
    {
        var root = new Root();
        var shallow = root.Write("package/Graphics/iigd_dch.inf", Root.DisplayInf());
        // Five folders below package/, found only in the mup.xml case.
        var deep = root.Write("package/a/b/c/d/e/deep.inf", Root.DisplayInf());
        if (withMup)
        {
            root.Write("package/mup.xml", "<mup/>");
        }

        var infs = await root.Get<IInstallerDriverCollector>().InstallerInfFiles;

        // The mup locator gives package/mup.xml when written and null otherwise.
        Assert.Equal(withMup ? Path.Combine(root.Dir, "package", "mup.xml") : null, root.Get<IMupFileLocator>().Locate());
        // Order uses the default culture comparison, under which package/a sorts before
        // package/Graphics.
        Assert.Equal(withMup ? new[] { deep, shallow } : new[] { shallow }, infs.Select(i => i.InfFilePath).Order().ToArray());
    }

    [Fact]
    public void ExtrasLocator_FindsTheExtrasAndShaderFolders_OnlyWhenPresent()
    {
        var root = new Root();
        var extras = root.Get<IExtrasLocator>();
        // A package folder holding only an unrelated file has neither special folder.
        root.Write("package/readme.txt");
        Assert.Null(extras.LocateExtrasDirectory());
        Assert.Null(extras.LocateShaderBinariesDirectory());

        root.Write("package/Extras/app.msi");
        root.Write("package/Resources/PrebuiltShaderBinaries/a.bin");
        // Once written, both folders are returned by their full paths under package/.
        Assert.Equal(Path.Combine(root.Dir, "package", "Extras"), extras.LocateExtrasDirectory()!.FullName);
        Assert.Equal(Path.Combine(root.Dir, "package", "Resources", "PrebuiltShaderBinaries"), extras.LocateShaderBinariesDirectory()!.FullName);
    }

    [Fact]
    public async Task DriverCertificateLocator_GivesTheCatalogFileTheInfNames_WhenItExists()
    {
        var root = new Root();
        var inf = root.Write("package/Graphics/iigd_dch.inf", Root.DisplayInf("CatalogFile = iigd_dch.cat"));
        var infFile = await root.Get<IInfFileFactory>().CreateInfFileAsync(inf);
        var locator = root.Get<IDriverCertificateLocator>();

        // The INF names iigd_dch.cat, but the locator gives null until that file exists beside the
        // INF.
        Assert.Null(locator.GetDriverCertificateLocation(infFile));
        var catalog = root.Write("package/Graphics/iigd_dch.cat");
        Assert.Equal(catalog, locator.GetDriverCertificateLocation(infFile));
    }

    [Fact]
    public void PathSecureLocationChecker_AcceptsATempFolder_AndRefusesSystemFolders()
    {
        var checker = new Root().Get<IPathSecureLocationChecker>();

        Assert.True(checker.IsSafeLocation(Path.Combine(Path.GetTempPath(), "sub", "x.log")));
        // Neither temp nor a special folder: safe (Windows' folders, empty on Linux, refuse nothing).
        Assert.True(checker.IsSafeLocation("/srv/package/x.log"));
        Assert.False(checker.IsSafeLocation(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "x.log")));
        Assert.False(checker.IsSafeLocation(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "x.log")));
        // An empty path is refused.
        Assert.False(checker.IsSafeLocation(""));
    }

    [Fact]
    public void AppInstallerVersionCollector_ReadsAFilesVersion_AndSendsMsiFilesToTheMsiCollector()
    {
        var root = new Root();
        // A library assembly with a known file version, copied under an .msi name so the same file
        // goes down the MSI path.
        var built = typeof(CommandLine.Parser).Assembly.Location;
        var asMsi = Path.Combine(root.Dir, "package.msi");
        File.Copy(built, asMsi);
        var collector = root.Get<IAppInstallerVersionCollector>();

        // A non-MSI file's version comes from its own version resource.
        Assert.Equal(new Version(2, 9, 1), collector.Collect(built));
        // The MSI collector asks msi.dll (Windows-only): here it answers nothing, the file's own version is not read.
        Assert.Null(collector.Collect(asMsi));
    }
}
