using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using DSAClientCommon.Controllers;
using DSAClientCommon.Models;
using DSAIntegration.Clients;
using DSAClientCommon.Models.Enums;
using DSAIntegration.Models.Enums;
using DSAIntegration.Models.Internal;
using DSAIntegration.Models.Public;

namespace DSAIntegration.Actions
{
    /// <summary>
    /// Work with the DSA Settings
    /// </summary>
    internal class Settings
    {
        /// <summary>
        /// Retrieves the settings from the service via the rest client.
        /// </summary>
        /// <param name="restClient"></param>
        /// <param name="userLanguage"></param>
        /// <param name="cancelToken"></param>
        /// <returns>A <c>ClientSettings</c> object wrapped in an IdsaResult.</returns>
        public static async Task<IdsaResult<ClientSettings>> GetSettingsAsync(
            RestClient restClient,
            UserLanguage userLanguage,
            CancellationToken? cancelToken)
        {
            var exceptions = new ConcurrentBag<Exception>();
            var resultCode = IdsaResultCode.Error;
            ClientSettings data = null;


            try
            {
                // check port
                if (restClient.ServicePort == null)
                {
                    resultCode = IdsaResultCode.NoServicePort;
                    return new IdsaResult<ClientSettings>(data, resultCode, exceptions);
                }

                // get the request parameters
                LocalizationController.GetUriPathFromUserLanguage(userLanguage, out var appId, out var locale);

                var requestUri =
                    RestClientRequestBuilder.GetSettingsRequest((int)restClient.ServicePort, appId, locale);

                // GET the request from the service
                var responseStr = await restClient.GetResponseFromServiceAsync(requestUri, cancelToken);

                // Deserialize the JSON response data
                data = ClientSettings.FromJson(responseStr);

                // If we reach this point without data, it means the service was not able to provide the settings.
                if (data != null) resultCode = IdsaResultCode.Success;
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

            return new IdsaResult<ClientSettings>(data, resultCode, exceptions);
        }

        /// <summary>
        /// Sets an individual setting value.
        /// </summary>
        /// <param name="restClient"></param>
        /// <param name="clientSetting"></param>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        public static async Task<IdsaResult> SetSettingValueAsync(
            RestClient restClient,
            ClientSetting clientSetting,
            CancellationToken? cancelToken)
        {
            var exceptions = new ConcurrentBag<Exception>();
            var resultCode = IdsaResultCode.Error;

            try
            {
                // check port
                if (restClient.ServicePort == null)
                {
                    resultCode = IdsaResultCode.NoServicePort;
                    return new IdsaResult(resultCode, exceptions);
                }

                // Get the request parameters.
                var requestUri =
                    RestClientRequestBuilder.SetSettingsRequest((int)restClient.ServicePort,
                        clientSetting, out var postBody);

                // POST the request to the service and get the response
                var responseStr =
                    await restClient.PostResponseFromServiceAsync(requestUri, postBody, cancelToken);

                // Deserialize the JSON response.
                var response = SettingsResult.FromJson(responseStr);

                // If we get the expected response data from the service, we can check the error code.
                if (response != null && response.ErrorCode == (int)IdsaResultCode.Success)
                    resultCode = IdsaResultCode.Success;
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

            return new IdsaResult(resultCode, exceptions);
        }

        /// <summary>
        /// Gets the number of driver feed updates remaining until the DSA auto update time expires
        /// </summary>
        /// <param name="restClient"></param>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        public static async Task<IdsaResult<RemainingRefreshesResponse>> GetRemainingRefreshesAsync(
            RestClient restClient,
            CancellationToken? cancelToken)
        {
            var exceptions = new ConcurrentBag<Exception>();
            var resultCode = IdsaResultCode.Error;
            RemainingRefreshesResponse data = null;

            try
            {
                // check port
                if (restClient.ServicePort == null)
                {
                    resultCode = IdsaResultCode.NoServicePort;
                    return new IdsaResult<RemainingRefreshesResponse>(data, resultCode, exceptions);
                }

                // Get the request parameters.
                var requestUri =
                    RestClientRequestBuilder.GetRemainingRefreshesRequest((int)restClient.ServicePort);

                // GET the request from the service
                var responseStr = await restClient.GetResponseFromServiceAsync(requestUri, cancelToken);

                // Deserialize the JSON response data
                data = RemainingRefreshesResponse.FromJson(responseStr);

                // If we reach this point without data, it means the service was not able to provide the information.
                if (data != null) resultCode = IdsaResultCode.Success;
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

            return new IdsaResult<RemainingRefreshesResponse>(data, resultCode, exceptions);
        }
    }
}
