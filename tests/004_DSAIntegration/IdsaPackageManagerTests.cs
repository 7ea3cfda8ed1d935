/*
 * Tests IdsaPackageManager against a StandInService fixture that xUnit creates once for the class
 * and shares across its tests. Each test gets its own manager, because every test runs on a new
 * class instance. The calls cover status, scans with filter and language, cancellation, download
 * progress, install outcomes, beta opt-in and refresh counts. Request checks read LogCount before
 * the call and then call WaitForLog from that index for a query fragment, so requests from other
 * tests cannot satisfy them. NoServiceTests has no fixture and expects Error.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DSAClientCommon.Models.Enums;
using DSAIntegration.Models.Enums;
using Xunit;

namespace DSAIntegration.Tests
{
    public class IdsaPackageManagerTests : IClassFixture<StandInService>
    {
        private readonly StandInService _service;
        private readonly IdsaPackageManager _manager = new();

        public IdsaPackageManagerTests(StandInService service)
        {
            _service = service;
        }

        [Fact]
        public async Task Status_is_Success_while_the_service_runs()
        {
            var result = await _manager.GetDsaStatusAsync();

            Assert.Equal(IdsaResultCode.Success, result.ResultCode);
        }

        [Fact]
        public async Task Scan_gives_the_data_file_packages_and_a_component_filter_narrows_them()
        {
            // Without a component argument the scan returns all four packages; the Graphics filter
            // keeps 1 and 3.
            var all = await _manager.GetPackagesWithUpdatesAsync(language: LanguageSetting.En);
            var graphics = await _manager.GetPackagesWithUpdatesAsync(ComponentType.Graphics, LanguageSetting.En);

            Assert.Equal(IdsaResultCode.Success, all.ResultCode);
            Assert.Equal(new uint[] { 1, 2, 3, 4 }, all.Data.Packages.Select(o => o.Id));
            Assert.Equal(new uint[] { 1, 3 }, graphics.Data.Packages.Select(o => o.Id));
        }

        [Fact]
        public async Task Scan_query_carries_the_language_and_country_of_the_default_Arabic()
        {
            var from = _service.LogCount;

            // No language is passed, so the default applies and the query is expected to carry
            // language=ar and country=SA.
            await _manager.GetPackagesWithUpdatesAsync();

            Assert.True(_service.WaitForLog(from, "getproductsanddownloads?language=ar&country=SA&"));
        }

        [Fact]
        public async Task Cancelled_scan_is_returned_as_Canceled()
        {
            await _manager.GetDsaStatusAsync();

            // The token is already cancelled, and the result is expected to be Canceled with an
            // empty but non-null package list.
            var result = await _manager.GetPackagesWithUpdatesAsync(language: LanguageSetting.En, cancelToken: new CancellationToken(true));

            Assert.Equal(IdsaResultCode.Canceled, result.ResultCode);
            Assert.Empty(result.Data.Packages);
        }

        [Fact]
        public async Task Download_reports_rising_progress_and_ends_Success()
        {
            var progress = new List<uint>();

            // Each reported percent is recorded. The asserts need more than one report, a
            // non-decreasing order and a final 100.
            var result = await _manager.DownloadPackageAsync(1, (id, percent) => progress.Add(percent));

            Assert.Equal(IdsaResultCode.Success, result.ResultCode);
            Assert.True(progress.Count > 1);
            Assert.Equal(progress.OrderBy(o => o), progress);
            Assert.Equal(100u, progress.Last());
        }

        [Fact]
        public async Task Cancelled_download_sends_the_cancel()
        {
            using var cancel = new CancellationTokenSource();
            var from = _service.LogCount;

            // Cancelling from the first progress report stops the download midway, and the manager
            // is then expected to send download/cancel to the service.
            var result = await _manager.DownloadPackageAsync(2, (id, percent) => cancel.Cancel(), cancel.Token);

            Assert.Equal(IdsaResultCode.Canceled, result.ResultCode);
            Assert.True(_service.WaitForLog(from, "download/cancel?"));
        }

        [Fact]
        public async Task Install_ends_Success_RebootRequired_or_Error_as_the_service_reports()
        {
            // Package 3 in Default mode, 4 in Express mode and 2 in Default mode are expected to
            // give Success, RebootRequired and Error in turn.
            var plain = await _manager.InstallPackageAsync(3, InstallMode.Default, (id, started) => { });
            var reboot = await _manager.InstallPackageAsync(4, InstallMode.Express, (id, started) => { });
            var notDownloaded = await _manager.InstallPackageAsync(2, InstallMode.Default, (id, started) => { });

            Assert.Equal(IdsaResultCode.Success, plain.ResultCode);
            Assert.Equal(IdsaResultCode.RebootRequired, reboot.ResultCode);
            Assert.Equal(IdsaResultCode.Error, notDownloaded.ResultCode);
        }

        [Fact]
        public async Task Beta_opt_in_round_trips()
        {
            var before = await _manager.GetBetaOptInAsync();

            // The setting lives in the shared service, so the check compares against the value
            // read first instead of a fixed one.
            var set = await _manager.SetBetaOptInAsync(!before.Data);
            var after = await _manager.GetBetaOptInAsync();

            Assert.Equal(IdsaResultCode.Success, set.ResultCode);
            Assert.Equal(IdsaResultCode.Success, after.ResultCode);
            Assert.Equal(!before.Data, after.Data);
        }

        [Fact]
        public async Task Remaining_refreshes_go_down_after_a_forced_refresh()
        {
            var before = await _manager.GetRemainingRefreshesAsync();

            // A forced refresh is expected to use up exactly one remaining refresh, measured
            // against the count read before it.
            await _manager.GetPackagesWithUpdatesAsync(language: LanguageSetting.En, forceRefresh: true);
            var after = await _manager.GetRemainingRefreshesAsync();

            Assert.Equal(IdsaResultCode.Success, after.ResultCode);
            Assert.Equal(before.Data - 1, after.Data);
        }
    }

    public class NoServiceTests
    {
        [Fact]
        public async Task Without_the_service_every_call_gives_the_status_code_of_its_absence()
        {
            var manager = new IdsaPackageManager();

            // Here no process named DSAService runs, so the service check fails and the registry
            // fallback is not there off Windows: the session ends in Error.
            var status = await manager.GetDsaStatusAsync();
            var packages = await manager.GetPackagesWithUpdatesAsync(language: LanguageSetting.En);

            Assert.Equal(IdsaResultCode.Error, status.ResultCode);
            Assert.Equal(IdsaResultCode.Error, packages.ResultCode);
            // Even on Error the package list is empty, not null.
            Assert.Empty(packages.Data.Packages);
        }
    }
}
