/*
 * Builds a Root with --outputFullLog and parses the arguments. It then resolves every service type
 * that AddInstallerCore registers, which fails if any registration or one of its dependencies
 * cannot be built. Finally it checks that the switch reached IInstallerModeSwitches.
 */
using System.Linq;
using Installer.Core;
using Installer.Core.Services.CommandLineArgsParser;
using Installer.Core.Services.CommandLineArgsParser.ArgsParserSwitches;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace InstallerCoreServices.Tests;

public class CompositionRootTests
{
    [Fact]
    public void EveryRegisteredService_ResolvesFromTheCompositionRoot()
    {
        var root = new Root("--outputFullLog");
        Assert.True(root.Get<IArgsParserService>().ParseArgs());

        // Distinct avoids resolving a type twice. GetServices returns every registration of a
        // type, so a type registered more than once is checked in full.
        foreach (var serviceType in new ServiceCollection().AddInstallerCore().Select(d => d.ServiceType).Distinct())
        {
            Assert.All(root.Services.GetServices(serviceType), Assert.NotNull);
            Assert.NotEmpty(root.Services.GetServices(serviceType));
        }

        Assert.True(root.Get<IInstallerModeSwitches>().OutputFullLog);
    }
}
