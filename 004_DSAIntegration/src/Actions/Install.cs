/*
 * Starts an install for one update and turns the service's install status into a result code plus
 * a finished flag. Both methods need RestClient.ServicePort to be set, and any exception is caught
 * and returned inside the result instead of being thrown. A caller can poll
 * CheckInstallProgressAsync until the flag becomes true.
 */
using DSAClientCommon.Config;
using DSAClientCommon.Models;
using DSAClientCommon.Models.Enums;
using DSAIntegration.Clients;
using DSAIntegration.Models.Enums;
using DSAIntegration.Models.Public;
using System.Collections.Concurrent;

namespace DSAIntegration.Actions
{
    internal class Install
    {
        /// <summary>
        /// Takes no cancellation token, and the reply is ignored, so Success means only that the
        /// POST was accepted.
        /// </summary>
        public static async Task<IdsaResult> StartInstallingUpdateAsync(
            RestClient restClient, uint updateId, InstallMode installMode)
        {
            var resultCode = IdsaResultCode.Error;
            var exceptions = new ConcurrentBag<Exception>();
            try
            {
                if (restClient.ServicePort == null)
                {
                    return new IdsaResult(IdsaResultCode.NoServicePort, exceptions);
                }

                var requestUri = RestClientRequestBuilder.GetInstallRequest(
                    restClient.ServicePort.Value, updateId, installMode, out var requestContent
                );

                var _ = await restClient.PostResponseFromServiceAsync(requestUri, requestContent);

                resultCode = IdsaResultCode.Success;
            }
            catch (Exception e)
            {
                exceptions.Add(e);
            }

            return new IdsaResult(resultCode, exceptions);
        }

        /// <summary>
        /// The result's value says whether polling can stop, and the result code gives the outcome.
        /// </summary>
        public static async Task<IdsaResult<bool>> CheckInstallProgressAsync(RestClient restClient, uint updateId)
        {
            var resultCode = IdsaResultCode.Error;
            var exceptions = new ConcurrentBag<Exception>();
            var isFinished = false;
            try
            {
                if (restClient.ServicePort == null)
                {
                    return new IdsaResult<bool>(isFinished, IdsaResultCode.NoServicePort, exceptions);
                }

                var requestUri = RestClientRequestBuilder.GetInstallProgressRequest(restClient.ServicePort.Value);
                var response = await restClient.GetResponseFromServiceAsync(requestUri);

                var allInstallsStatus = AllInstallsStatus.FromJson(response);
                // An absent or unmatched entry leaves installStatus null, so the switch falls to
                // the default case.
                var installStatus = allInstallsStatus?.Installs?.FirstOrDefault(o => o.Id == updateId);
                // For example, AwaitingReboot returns true with RebootRequired, while
                // a null status returns true with Error.
                switch (installStatus?.Status)
                {
                    case InstallationStatus.Success:
                        isFinished = true;
                        resultCode = IdsaResultCode.Success;
                        break;

                    case InstallationStatus.AwaitingReboot:
                    case InstallationStatus.ImmediateReboot:
                        isFinished = true;
                        resultCode = IdsaResultCode.RebootRequired;
                        break;

                    // The statuses of an install still under way report Success but leave isFinished false.
                    case InstallationStatus.Unstarted:
                    case InstallationStatus.Installing:
                    case InstallationStatus.PendingResult:
                        resultCode = IdsaResultCode.Success;
                        break;

                    // Every other status (failed, cancelled, unknown), including null, stops polling with Error.
                    default:
                        isFinished = true;
                        resultCode = IdsaResultCode.Error;
                        break;
                }
            }
            catch (Exception e)
            {
                // An exception leaves isFinished false and the code at Error.
                exceptions.Add(e);
            }

            return new IdsaResult<bool>(isFinished, resultCode, exceptions);
        }
    }
}
