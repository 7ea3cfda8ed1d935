/*
 * Example caller of part 004 (DSAIntegration.IdsaPackageManager): checks the local update service, lists
 * the driver updates it offers, downloads and installs the first one with progress, reads and flips the
 * beta opt-in, forces a refresh and prints the remaining refreshes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DSAClientCommon.Models.Enums;
using DSAIntegration;

namespace DSAIntegrationExample
{
    internal static class Program
    {
        /// <summary>
        /// Answers 1 only when the service check fails and 0 otherwise; later steps print their
        /// result codes but do not change the exit code.
        /// </summary>
        private static async Task<int> Main()
        {
            var manager = new IdsaPackageManager();

            var status = await manager.GetDsaStatusAsync();
            Console.WriteLine($"Service status: {status.ResultCode}");
            // Only a Success result goes on; any other code stops the example before the service
            // is asked for packages.
            if (status.ResultCode != DSAIntegration.Models.Enums.IdsaResultCode.Success)
            {
                Console.WriteLine("The update service (DSAService) is not reachable; start it first.");
                return 1;
            }

            var packages = await manager.GetPackagesWithUpdatesAsync(language: LanguageSetting.SystemDefault);
            // The count and the from-cache flag come from the data of this first query, made for
            // every component type in the system's default language.
            Console.WriteLine($"Updates offered: {packages.ResultCode}, {packages.Data.Packages.Count} (from cache: {packages.Data.FromCache})");
            foreach (var package in packages.Data.Packages)
            {
                // The size is divided by 1,048,576 to print megabytes, so 5,242,880 prints as 5;
                // the date uses the current culture's short date pattern.
                Console.WriteLine($"  {package.Id} {package.Name} {package.Version} ({package.FileSize / (1024 * 1024)} MB, released {package.ReleaseDate:d}{(package.IsBeta ? ", beta" : "")})");
            }

            // This query asks only for graphics components, in English, and prints their names
            // joined by commas.
            var graphics = await manager.GetPackagesWithUpdatesAsync(ComponentType.Graphics, LanguageSetting.En);
            Console.WriteLine($"Graphics updates: {string.Join(", ", graphics.Data.Packages.Select(o => o.Name))}");

            // FirstOrDefault gives null for an empty list, and then both the download and the
            // install are skipped.
            var first = packages.Data.Packages.FirstOrDefault();
            if (first != null)
            {
                // The callback runs for each progress report and prints the package id with its
                // percent.
                var download = await manager.DownloadPackageAsync(first.Id, (id, percent) => Console.WriteLine($"  download {id}: {percent}%"));
                Console.WriteLine($"Download of {first.Name}: {download.ResultCode}");

                // The install of the same package comes only after its download has returned.
                var install = await manager.InstallPackageAsync(first.Id, InstallMode.Default, (id, started) => Console.WriteLine($"  install {id}: running"));
                Console.WriteLine($"Install of {first.Name}: {install.ResultCode}");
            }

            var beta = await manager.GetBetaOptInAsync();
            Console.WriteLine($"Beta opt-in: {beta.Data} ({beta.ResultCode})");
            // The opt-in is set to the opposite of the value just read, so false becomes true, and
            // it is read again to print the stored value.
            var set = await manager.SetBetaOptInAsync(!beta.Data);
            beta = await manager.GetBetaOptInAsync();
            Console.WriteLine($"Beta opt-in set: {set.ResultCode}, now {beta.Data}");

            var refreshes = await manager.GetRemainingRefreshesAsync();
            Console.WriteLine($"Remaining refreshes: {refreshes.Data} ({refreshes.ResultCode})");
            // The remaining refreshes are printed before and after the forced refresh so the two
            // counts can be compared.
            var refreshed = await manager.GetPackagesWithUpdatesAsync(forceRefresh: true);
            refreshes = await manager.GetRemainingRefreshesAsync();
            Console.WriteLine($"Forced refresh: {refreshed.ResultCode}; remaining refreshes: {refreshes.Data}");
            return 0;
        }
    }
}
