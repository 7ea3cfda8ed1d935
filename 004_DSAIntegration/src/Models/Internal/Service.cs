/*
 * Reports whether the update service is installed and running, and whether the product is
 * installed, falling back to the registry when the service cannot be queried.
 */
using DSAClientCommon.Config;
using DSAIntegration.Controllers;
using Microsoft.Win32;
using System.ServiceProcess;
namespace DSAIntegration.Models.Internal;
internal class Service
{
    public static void GetDsaServiceStatus(out bool serviceInstalled, out bool serviceRunning, out bool dsaInstalled)
    {
        serviceInstalled = false;
        serviceRunning = false;

        try
        {
            using var skuService = new ServiceController(RestConfig.ServiceName);
            // Reading Status fails when no service has this name, so the catch runs with both
            // service flags still false.
            var status = skuService.Status;

            if (status == ServiceControllerStatus.Running)
            {
                serviceRunning = true;
            }

            serviceInstalled = true;
            dsaInstalled = true;
        }
        catch
        {
            dsaInstalled = RegistryController.FindSubKeyMultiStringValue(
                RegistryHive.LocalMachine,
                InstallerConfig.UninstallRegistryLocation,
                InstallerConfig.BundleUpgradeCodeKey,
                InstallerConfig.BundleUpgradeCode,
                true
            );
        }
    }
}
