using DSAClientCommon.Config;
using DSAClientCommon.Controllers;
using DSAClientCommon.Extensions;
using DSAClientCommon.Models;
using DSAClientCommon.Models.Enums;
using DSAIntegration.Actions;
using DSAIntegration.Clients;
using DSAIntegration.Models.Delegates;
using DSAIntegration.Models.Public;
using DSAIntegration.Models.Enums;
using DSAIntegration.Models.Internal;
using System.Collections.Concurrent;
using System.Globalization;

namespace DSAIntegration.Controllers
{
    /// <summary>
    /// Controls DSA REST session management
    /// </summary>
    internal class SessionController : IDisposable
    {
        private bool _initialized = false;
        private readonly RestClient _restClient;

        /// <summary>
        /// Instantiates a new instance of SessionController
        /// </summary>
        public SessionController()
        {
            _restClient = new();
        }

        /// <summary>
        /// Disposes of all HttpClient instances
        /// </summary>
        public void Dispose()
        {
            _restClient.Dispose();
        }

        /// <summary>
        /// Initializes a new session with the DSA REST API
        /// </summary>
        /// <param name="cancelToken">Optional cancellation token for async task</param>
        /// <returns>IDSA result code</returns>
        public async Task<IdsaResultCode> InitSessionAsync(
            CancellationToken? cancelToken = null)
        {
            try
            {
                // Check service state
                Service.GetDsaServiceStatus(out bool isInstalled, out bool isRunning, out bool serviceExists);
                if (!serviceExists)
                {
                    return IdsaResultCode.DsaNotInstalled;
                }
                if (!isInstalled)
                {
                    return IdsaResultCode.ServiceNotFound;
                }
                if (!isRunning)
                {
                    return IdsaResultCode.ServiceNotRunning;
                }

                // Find REST service port
                bool isPortFound = await _restClient.FindServicePortAsync(cancelToken);
                if (!isPortFound)
                {
                    return IdsaResultCode.NoServicePort;
                }

                // Mark integration as initialized
                _initialized = true;
                return IdsaResultCode.Success;
            }
            catch (OperationCanceledException)
            {
                return IdsaResultCode.Canceled;
            }
            catch
            {
                return IdsaResultCode.Error;
            }
        }

        /// <summary>
        /// Gets the remaining number of allowed refreshes per hour (rate limit)
        /// </summary>
        /// <param name="cancelToken">Optional cancellation token for async task</param>
        /// <returns>IDSA result containing number of remaining refreshes</returns>
        public async Task<IdsaResult<int>> GetRemainingRefreshesAsync(
            CancellationToken? cancelToken = null)
        {
            ConcurrentBag<Exception> exceptions = new();
            int remainingRefreshes = 0;
            IdsaResultCode resultCode = IdsaResultCode.Error;

            try
            {
                // Init session if it hasn't been initialized
                if (!_initialized)
                {
                    IdsaResultCode initSessionResult = await InitSessionAsync(cancelToken);
                    if (initSessionResult != IdsaResultCode.Success)
                    {
                        return new(remainingRefreshes, initSessionResult, exceptions);
                    }
                }

                // Get remaining refreshes
                IdsaResult<RemainingRefreshesResponse> getRemainingRefreshesResult = await Settings.GetRemainingRefreshesAsync(_restClient, cancelToken);
                resultCode = getRemainingRefreshesResult.ResultCode;
                exceptions.AddRange(getRemainingRefreshesResult.Exceptions);
                if (getRemainingRefreshesResult?.Data?.RemainingRefreshes != null)
                {
                    remainingRefreshes = getRemainingRefreshesResult.Data.RemainingRefreshes;
                    resultCode = IdsaResultCode.Success;
                }
            }
            catch (OperationCanceledException ex)
            {
                exceptions.Add(ex);
                resultCode = IdsaResultCode.Canceled;
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
                resultCode = IdsaResultCode.Error;
            }
            return new(remainingRefreshes, resultCode, exceptions);
        }

        /// <summary>
        /// Gets whether the user is opted in to beta testing
        /// </summary>
        /// <param name="cancelToken">Optional cancellation token for async task</param>
        /// <returns>IDSA result containing whether the user is opted in to beta testing</returns>
        public async Task<IdsaResult<bool>> GetBetaOptInAsync(
            CancellationToken? cancelToken = null)
        {
            ConcurrentBag<Exception> exceptions = new();
            bool betaOptIn = false;
            IdsaResultCode resultCode = default;

            try
            {
                // Init session if it hasn't been initialized
                if (!_initialized)
                {
                    IdsaResultCode initSessionResult = await InitSessionAsync(cancelToken);
                    if (initSessionResult != IdsaResultCode.Success)
                    {
                        return new(betaOptIn, initSessionResult, exceptions);
                    }
                }

                // Get settings
                IdsaResult<ClientSettings> getSettingsResult = await Settings.GetSettingsAsync(
                    _restClient, UserLanguage.En, cancelToken);
                resultCode = getSettingsResult.ResultCode;
                exceptions.AddRange(getSettingsResult.Exceptions);

                // Get beta opt-in setting from settings list
                ClientSetting? betaOptInSetting = getSettingsResult?.Data?.Settings?.SingleOrDefault(
                    o => o.Name == RestConfig.BETA_OPT_IN_SETTING_NAME);
                if (betaOptInSetting != null)
                {
                    betaOptIn = betaOptInSetting.Value == "True";
                    resultCode = IdsaResultCode.Success;
                }
            }
            catch (OperationCanceledException ex)
            {
                exceptions.Add(ex);
                resultCode = IdsaResultCode.Canceled;
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
                resultCode = IdsaResultCode.Error;
            }
            return new(betaOptIn, resultCode, exceptions);
        }

        /// <summary>
        /// Sets whether the user is opted in to beta testing
        /// </summary>
        /// <param name="betaOptIn">Whether to opt in to beta testing</param>
        /// <param name="cancelToken">Optional cancellation token for async task</param>
        /// <returns>IDSA result</returns>
        public async Task<IdsaResult> SetBetaOptInAsync(bool betaOptIn, CancellationToken? cancelToken = null)
        {
            ConcurrentBag<Exception> exceptions = new();
            IdsaResultCode resultCode = default;

            try
            {
                // Init session if it hasn't been initialized
                if (!_initialized)
                {
                    IdsaResultCode initResult = await InitSessionAsync(cancelToken);
                    if (initResult != IdsaResultCode.Success)
                    {
                        return new(initResult, exceptions);
                    }
                }

                // Set beta optin
                ClientSetting clientSetting = new()
                {
                    Name = RestConfig.BETA_OPT_IN_SETTING_NAME,
                    Value = betaOptIn ? "True" : "False"
                };
                IdsaResult setSettingValueResult = await Settings.SetSettingValueAsync(_restClient, clientSetting, cancelToken);
                resultCode = setSettingValueResult.ResultCode;
                exceptions.AddRange(setSettingValueResult.Exceptions);
            }
            catch (OperationCanceledException ex)
            {
                exceptions.Add(ex);
                resultCode = IdsaResultCode.Canceled;
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
                resultCode = IdsaResultCode.Error;
            }
            return new(resultCode, exceptions);
        }

        /// <summary>
        /// Gets packages with updates
        /// </summary>
        /// <param name="componentType">Package component type filter</param>
        /// <param name="language">Package language setting</param>
        /// <param name="forceRefresh">Whether to force a new scan</param>
        /// <param name="cancelToken">Optional cancellation token for async task</param>
        /// <returns>IDSA result containing package data</returns>
        public async Task<IdsaResult<IdsaPackageData>> GetPackagesWithUpdatesAsync(
            ComponentType? componentType,
            LanguageSetting language,
            bool forceRefresh,
            CancellationToken? cancelToken = null)
        {
            ConcurrentBag<Exception> exceptions = new();
            IdsaPackageData packageData = new(default, new());
            IdsaResultCode resultCode = default;


            try
            {
                // Init session if it hasn't been initialized
                if (!_initialized)
                {
                    IdsaResultCode initResult = await InitSessionAsync(cancelToken);
                    if (initResult != IdsaResultCode.Success)
                    {
                        return new(packageData, initResult, exceptions);
                    }
                }

                UserLanguage userLanguage = LocalizationController.GetUserLanguageFromLanguageSetting(
                    language,
                    CultureInfo.InstalledUICulture.Name);

                // Get scan results
                IdsaResult<ScanResults> scanResults = await Scan.GetProductsAndDownloadsAsync(
                    _restClient,
                    userLanguage,
                    forceRefresh,
                    cancelToken);
                resultCode = scanResults.ResultCode;
                exceptions.AddRange(scanResults.Exceptions);

                // Translate scan results to package data
                packageData = new(scanResults.Data?.FromCache ?? false, new());
                List<AvailableUpdate> availableUpdates = FilterAvailableUpdates(componentType, scanResults.Data);
                foreach (AvailableUpdate availableUpdate in availableUpdates)
                {
                    packageData.Packages.Add(IdsaPackage.FromAvailableUpdate(availableUpdate));
                }
            }
            catch (OperationCanceledException ex)
            {
                exceptions.Add(ex);
                resultCode = IdsaResultCode.Canceled;
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
                resultCode = IdsaResultCode.Error;
            }
            return new(packageData, resultCode, exceptions);
        }

        /// <summary>
        /// Downloads an update package
        /// </summary>
        /// <param name="packageId">Package ID of the update to download</param>
        /// <param name="callback">Callback delegate method</param>
        /// <param name="cancelToken">Optional cancellation token for async task</param>
        /// <returns>IDSA result</returns>
        public async Task<IdsaResult> DownloadPackageAsync(
            uint packageId,
            DownloadPackageStatusCallback callback,
            CancellationToken? cancelToken = null)
        {
            IdsaResultCode resultCode = IdsaResultCode.Error;
            ConcurrentBag<Exception> exceptions = new();

            try
            {
                // Init session if it hasn't been initialized
                if (!_initialized)
                {
                    IdsaResultCode initResult = await InitSessionAsync(cancelToken);
                    if (initResult != IdsaResultCode.Success)
                    {
                        return new(initResult, exceptions);
                    }
                }

                // Start the download process
                IdsaResult download = await Download.StartDownloadingUpdateAsync(_restClient, packageId, cancelToken);
                if (download.ResultCode == IdsaResultCode.Success)
                {
                    bool isComplete = false;
                    while (!isComplete)
                    {
                        cancelToken?.ThrowIfCancellationRequested();
                        await Task.Delay(RestConfig.CallbackInterval);

                        // Get download progress
                        IdsaResult<DownloadStatus> progress = await Download.CheckDownloadProgressAsync(_restClient, packageId, cancelToken);
                        if (progress.ResultCode == IdsaResultCode.Success && progress.Data != null)
                        {
                            DownloadStatus downloadStatus = progress.Data;
                            uint percentComplete = downloadStatus.Size > 0 && downloadStatus.BytesDownloaded != null ? (uint)((downloadStatus.BytesDownloaded * 100) / downloadStatus.Size)! : 0;
                            callback.Invoke(packageId, percentComplete);
                            switch (downloadStatus.Status)
                            {
                                case DownloadState.Unstarted:
                                case DownloadState.Downloading:
                                    // These are considered to be non-terminal states, so we shouldn't exit the progress loop
                                    break;
                                case DownloadState.Downloaded:
                                    // Transferring data is considered a successful, terminal state, so we should exit the progress loop
                                    isComplete = true;
                                    resultCode = IdsaResultCode.Success;
                                    break;
                                default:
                                    // Any other state is considered a failed, terminal state
                                    isComplete = true;
                                    resultCode = IdsaResultCode.Error;
                                    break;
                            }
                        }
                        else
                        {
                            // The REST client returns results of type exception task canceled for
                            // retries after the http client has timeout out.  Exit the loop on
                            // these conditions
                            if (progress.Exceptions.IsEmpty == false &&
                                progress.Exceptions.First() is TaskCanceledException)
                            {
                                exceptions.Add(progress.Exceptions.First());
                                resultCode = IdsaResultCode.Canceled;
                                IdsaResult cancel = await Download.CancelDownloadingUpdateAsync(_restClient, packageId);
                                return new(resultCode, exceptions);
                            }
                            throw new Exception($"Failed to get download progress for update '{packageId}'.");
                        }
                    }
                    return new(resultCode, exceptions);
                }
                else
                {
                    return download;
                }
            }
            catch (OperationCanceledException ex)
            {
                exceptions.Add(ex);
                resultCode = IdsaResultCode.Canceled;
                IdsaResult cancel = await Download.CancelDownloadingUpdateAsync(_restClient, packageId);
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
                resultCode = IdsaResultCode.Error;
            }
            return new(resultCode, exceptions);
        }

        /// <summary>
        /// Installs an update package
        /// </summary>
        /// <param name="packageId">Package ID of the update to install</param>
        /// <param name="installMode">Install behavior to use when installing updates</param>
        /// <param name="callback">Callback delegate method</param>
        public async Task<IdsaResult> InstallPackageAsync(
            uint packageId,
            InstallMode installMode,
            InstallPackageStatusCallback callback)
        {
            IdsaResultCode resultCode = IdsaResultCode.Error;
            ConcurrentBag<Exception> exceptions = new();

            try
            {
                // Init session if it hasn't been initialized
                if (!_initialized)
                {
                    IdsaResultCode initResult = await InitSessionAsync();
                    if (initResult != IdsaResultCode.Success)
                    {
                        return new(initResult, exceptions);
                    }
                }

                // Start the install process
                IdsaResult install = await Install.StartInstallingUpdateAsync(_restClient, packageId, installMode);
                if (install.ResultCode == IdsaResultCode.Success)
                {
                    bool isComplete = false;
                    while (!isComplete)
                    {
                        await Task.Delay(RestConfig.CallbackInterval);

                        // Get install progress
                        IdsaResult<bool> progress = await Install.CheckInstallProgressAsync(_restClient, packageId);
                        if (progress.ResultCode == IdsaResultCode.Success || progress.ResultCode == IdsaResultCode.RebootRequired)
                        {
                            isComplete = progress.Data;
                            resultCode = progress.ResultCode;
                            callback.Invoke(packageId, true);
                        }
                        else
                        {
                            throw new Exception($"Failed to get install progress for update '{packageId}'.");
                        }
                    }
                    return new(resultCode, exceptions);
                }
                else
                {
                    return install;
                }
            }
            catch (Exception ex)
            {
                exceptions.Add(ex);
                resultCode = IdsaResultCode.Error;
            }
            return new(resultCode, exceptions);
        }

        /// <summary>
        /// Filter scan results
        /// </summary>
        /// <param name="componentType">Component type</param>
        /// <param name="scanResults">Unfiltered scan result</param>
        /// <returns>List of filtered available updates</returns>
        private List<AvailableUpdate> FilterAvailableUpdates(ComponentType? componentType, ScanResults? scanResults)
        {
            List<AvailableUpdate> filteredResults = [];
            if (scanResults != null && scanResults.AvailableUpdates?.Count > 0)
            {
                // Component type not specified, return all available updates
                if (componentType == null)
                {
                    foreach (AvailableUpdate update in scanResults.AvailableUpdates)
                        filteredResults.Add(update);
                }
                else
                {
                    // Component type filter specified by caller, only add available updates
                    // relevant to the specified component type
                    List<Category> categories = scanResults.DevicesAndDrivers?.Categories?.Values.Where(o => o.Name == (componentType.ToString())).ToList() ?? new();
                    List<int> updateIds = new();
                    foreach (Category category in categories)
                    {
                        if (category.Devices?.Count > 0)
                        {
                            foreach (DeviceDetails device in category.Devices)
                            {
                                if (device.UpdateIds?.Count > 0)
                                {
                                    foreach (int updateId in device.UpdateIds)
                                    {
                                        if (!updateIds.Contains(updateId))
                                        {
                                            updateIds.Add(updateId);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    foreach (AvailableUpdate availableUpdate in scanResults.AvailableUpdates)
                    {
                        if (availableUpdate.Id != null && updateIds.Contains((int)availableUpdate.Id))
                        {
                            filteredResults.Add(availableUpdate);
                        }
                    }
                }
            }
            return filteredResults;
        }
    }
}
