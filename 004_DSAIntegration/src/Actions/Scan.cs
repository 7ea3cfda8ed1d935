/*
 * Runs a scan of the computer through the local service in the user's language and parses the JSON
 * reply into ScanResults. The scan works only after FindServicePortAsync has set
 * RestClient.ServicePort.
 */
using DSAClientCommon.Config;
using DSAClientCommon.Controllers;
using DSAClientCommon.Models;
using DSAClientCommon.Models.Enums;
using DSAIntegration.Clients;
using DSAIntegration.Models.Enums;
using DSAIntegration.Models.Public;
using System.Collections.Concurrent;

namespace DSAIntegration.Actions
{
    internal class Scan
    {
        /// <summary>
        /// On any failure the returned ScanResults stays null, and the code shows whether the
        /// failure came from a missing port, a cancellation or an error.
        /// </summary>
        public static async Task<IdsaResult<ScanResults>> GetProductsAndDownloadsAsync(
            RestClient restClient, UserLanguage userLanguage, bool forceRefresh, CancellationToken? cancelToken = null)
        {
            var exceptions = new ConcurrentBag<Exception>();
            var resultCode = IdsaResultCode.Error;
            var scanResults = (ScanResults?)null;
            try
            {
                if (restClient.ServicePort == null)
                {
                    return new IdsaResult<ScanResults>(
                        scanResults, IdsaResultCode.NoServicePort, exceptions
                    );
                }

                // Turns the user's language into the language and country strings that the scan
                // query needs.
                LocalizationController.GetUriPathFromUserLanguage(userLanguage, out var language, out var country);

                // Setting forceRefresh picks the refresh command, and leaving it false picks the
                // plain scan command.
                var uri = forceRefresh ?
                    RestClientRequestBuilder.ScanRefreshRequest(restClient.ServicePort.Value, language, country) :
                    RestClientRequestBuilder.ScanRequest(restClient.ServicePort.Value, language, country);

                var response = await restClient.GetResponseFromServiceAsync(uri, cancelToken);

                // A reply counts as Success only when it parses without an exception to a
                // non-null result.
                scanResults = ScanResults.FromJson(response);
                resultCode = scanResults != null ? IdsaResultCode.Success : IdsaResultCode.Error;
            }
            catch (OperationCanceledException e)
            {
                // Must come before the general catch so that a cancellation is reported as
                // Canceled rather than Error.
                exceptions.Add(e);
                resultCode = IdsaResultCode.Canceled;
            }
            catch (Exception e)
            {
                exceptions.Add(e);
            }

            return new IdsaResult<ScanResults>(scanResults, resultCode, exceptions);
        }
    }
}
