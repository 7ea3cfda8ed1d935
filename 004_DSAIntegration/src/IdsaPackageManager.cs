/*
 * Public entry point that forwards every call to one SessionController created with the manager,
 * so all calls on a manager share that controller instance. GetDsaStatusAsync is the only method
 * that catches exceptions; the others return whatever the controller returns and let its
 * exceptions propagate to the caller. Results come back as IdsaResult or IdsaResult<T>, pairing a
 * result code with any collected exceptions.
 */
using DSAClientCommon.Models.Enums;
using DSAIntegration.Controllers;
using DSAIntegration.Models.Public;
using System.Collections.Concurrent;
namespace DSAIntegration;
public class IdsaPackageManager
{
    /// <summary>
    /// Created once in the constructor and reused by every method below.
    /// </summary>
    private readonly SessionController _sessionController;
    public IdsaPackageManager()
    {
        _sessionController = new SessionController();
    }

    public async Task<IdsaResult> GetDsaStatusAsync(CancellationToken? cancelToken = default)
    {
        ConcurrentBag<Exception> exceptions = [];
        // Starts as Error, so if InitSessionAsync throws, the result reports Error with the
        // exception in the bag instead of rethrowing.
        var code = Models.Enums.IdsaResultCode.Error;

        try
        {
            code = await _sessionController.InitSessionAsync(cancelToken);
        }
        catch (Exception ex)
        {
            exceptions.Add(ex);
        }

        return new(code, exceptions);
    }

    public async Task<IdsaResult<int>> GetRemainingRefreshesAsync(CancellationToken? cancelToken = default)
    {
        var result = await _sessionController.GetRemainingRefreshesAsync(cancelToken);

        return result;
    }

    public async Task<IdsaResult<bool>> GetBetaOptInAsync(CancellationToken? cancelToken = default)
    {
        var result = await _sessionController.GetBetaOptInAsync(cancelToken);

        return result;
    }

    public async Task<IdsaResult> SetBetaOptInAsync(bool optIn, CancellationToken? cancelToken = default)
    {
        var result = await _sessionController.SetBetaOptInAsync(optIn, cancelToken);

        return result;
    }

    /// <summary>
    /// When no language is passed, Arabic is sent; a null componentType is passed through
    /// unchanged.
    /// </summary>
    public async Task<IdsaResult<IdsaPackageData>> GetPackagesWithUpdatesAsync(ComponentType? componentType = default, LanguageSetting language = LanguageSetting.Arabic, bool forceRefresh = false, CancellationToken? cancelToken = default)
    {
        var result = await _sessionController.GetPackagesWithUpdatesAsync(componentType, language, forceRefresh, cancelToken);

        return result;
    }

    public async Task<IdsaResult> DownloadPackageAsync(uint packageId, Models.Delegates.DownloadPackageStatusCallback callback, CancellationToken? cancelToken = default)
    {
        var result = await _sessionController.DownloadPackageAsync(packageId, callback, cancelToken);

        return result;
    }

    /// <summary>
    /// Unlike download, install takes no cancellation token, so it cannot be cancelled through this
    /// call.
    /// </summary>
    public async Task<IdsaResult> InstallPackageAsync(uint packageId, InstallMode installMode, Models.Delegates.InstallPackageStatusCallback callback)
    {
        var result = await _sessionController.InstallPackageAsync(packageId, installMode, callback);

        return result;
    }
}
