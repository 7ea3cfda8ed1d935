/*
 * Starts, cancels and polls downloads through RestClient, and turns every outcome into an
 * IdsaResult with a result code and the caught exceptions. Each method checks ServicePort first
 * and makes no request while it is null. Progress polling fetches the status of all downloads and
 * picks out the entry whose id matches.
 */
using DSAIntegration.Clients;
using DSAIntegration.Models.Enums;
using DSAIntegration.Models.Public;
using System.Collections.Concurrent;
using DSAIntegration.Models.Internal;
using DSAClientCommon.Models;
using DSAClientCommon.Config;

namespace DSAIntegration.Actions
{
    internal class Download
    {
        /// <summary>
        /// The service's reply is ignored, so Success means only that the POST returned a success
        /// status.
        /// </summary>
        public static async Task<IdsaResult> StartDownloadingUpdateAsync(
            RestClient restClient, uint updateId, CancellationToken? cancelToken = null)
        {
            var resultCode = IdsaResultCode.Error;
            var exceptions = new ConcurrentBag<Exception>();
            try
            {
                // Returns NoServicePort before any request when FindServicePortAsync has not yet
                // found a port.
                if (restClient.ServicePort == null)
                {
                    return new IdsaResult(IdsaResultCode.NoServicePort, exceptions);
                }

                var requestUri = RestClientRequestBuilder.GetDownloadRequest(restClient.ServicePort.Value, updateId, out var requestContent);

                var _ = await restClient.PostResponseFromServiceAsync(requestUri, requestContent, cancelToken);

                resultCode = IdsaResultCode.Success;
            }
            catch (OperationCanceledException e)
            {
                exceptions.Add(e);
                resultCode = IdsaResultCode.Canceled;
            }
            catch (Exception e)
            {
                exceptions.Add(e);
            }

            return new IdsaResult(resultCode, exceptions);
        }

        /// <summary>
        /// Takes no cancellation token, so only the client timeout can stop this request, and any
        /// failure, including that timeout, is reported as Error.
        /// </summary>
        public static async Task<IdsaResult> CancelDownloadingUpdateAsync(RestClient restClient, uint updateId)
        {
            var resultCode = IdsaResultCode.Error;
            var exceptions = new ConcurrentBag<Exception>();
            try
            {
                if (restClient.ServicePort == null)
                {
                    return new IdsaResult(IdsaResultCode.NoServicePort, exceptions);
                }

                var requestUri = RestClientRequestBuilder.GetCancelDownloadRequest(restClient.ServicePort.Value, updateId, out var requestContent);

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
        /// A cancellation here reaches the general catch and is reported as Error, unlike in
        /// StartDownloadingUpdateAsync.
        /// </summary>
        public static async Task<IdsaResult<DownloadStatus>> CheckDownloadProgressAsync(
            RestClient restClient, uint updateId, CancellationToken? cancelToken = null)
        {
            var exceptions = new ConcurrentBag<Exception>();

            try
            {
                if (restClient.ServicePort == null)
                {
                    return new IdsaResult<DownloadStatus>(null, IdsaResultCode.NoServicePort, exceptions);
                }

                var requestUri = RestClientRequestBuilder.GetDownloadProgressRequest(restClient.ServicePort.Value);

                var response = await restClient.GetResponseFromServiceAsync(requestUri, cancelToken);

                var allDownloadsStatus = AllDownloadsStatus.FromJson(response);
                // Takes the first entry with a matching id. A missing list, an empty list or no
                // matching id all give null.
                var downloadStatus = allDownloadsStatus?.Downloads?.FirstOrDefault(o => o.Id == updateId);

                // Finding no entry counts as Error even though the request itself succeeded.
                var resultCode = downloadStatus != null ? IdsaResultCode.Success : IdsaResultCode.Error;
                return new IdsaResult<DownloadStatus>(downloadStatus, resultCode, exceptions);
            }
            catch (Exception e)
            {
                exceptions.Add(e);
                return new IdsaResult<DownloadStatus>(null, IdsaResultCode.Error, exceptions);
            }
        }
    }
}
