/*
 * Wraps one shared HttpClient for calls to the local service and reports every failure to the
 * caller as an exception. FindServicePortAsync must run first, because the actions read
 * ServicePort and stop with NoServicePort while it is null. After that, the request builder
 * produces URIs, and GetResponseFromServiceAsync or PostResponseFromServiceAsync send them and
 * return the raw response text for the caller to parse.
 */
using DSAIntegration.Models.Internal;
using System.Net;
using System.Reflection;
using DSAClientCommon.Config;

namespace DSAIntegration.Clients
{
    /// <summary>
    /// Owns the HttpClient it creates, so disposing this instance disposes the client and ends
    /// every later request.
    /// </summary>
    internal class RestClient : IDisposable
    {
        /// <summary>
        /// Built once in the constructor and reused for every request, so the proxy, timeout and
        /// default headers apply to all calls.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Stays null until FindServicePortAsync finds a matching port, and a later failed search
        /// leaves the earlier value in place.
        /// </summary>
        public int? ServicePort { get; private set; }

        /// <summary>
        /// Joins the executing assembly's name with the app domain's friendly name in parentheses,
        /// for example "Lib (App.exe)".
        /// </summary>
        private static string? UserAgent => 
            Assembly.GetExecutingAssembly()?.GetName()?.Name +
            " (" + AppDomain.CurrentDomain?.FriendlyName + ")";

        public RestClient()
        {
            _httpClient = InitHttpClient();
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }


        /// <summary>
        /// Tries the configured ports in order and stops at the first one whose ping reply parses
        /// with an Id equal to RestConfig.PingReturnValue. Any exception, including a cancellation
        /// raised during the request, only moves the loop to the next port. A cancellation on the
        /// last port therefore returns false rather than throwing.
        /// </summary>
        public async Task<bool> FindServicePortAsync(CancellationToken? cancelToken = null)
        {
            foreach (var port in RestConfig.HttpBindingPorts)
            {
                // Look for cancellation at the start of this for loop
                cancelToken?.ThrowIfCancellationRequested();

                try
                {
                    var response = await GetUriAsStringAsync(
                        RestClientRequestBuilder.PingRequest(port),
                        cancelToken
                    );

                    // A reply that fails to parse throws and is absorbed below, and a null result
                    // fails the Id comparison, so either way the next port is tried.
                    var pingResponse = PingResponse.FromJson(response);
                    if (pingResponse?.Id == RestConfig.PingReturnValue)
                    {
                        ServicePort = port;
                        return true;
                    }
                }
                catch
                {
                    // don't throw exception on ping fail, just fail the function
                }
            }

            return false;
        }

        /// <summary>
        /// Blocks the calling thread until the reply, and its token source cancels 10 milliseconds after
        /// it is created.
        /// </summary>
        public void Get(Uri uri)
        {
            using var downloadTimeoutCancellationSource = new CancellationTokenSource(10);
            try
            {
                // Call synchronously
                using var response = _httpClient.GetAsync(uri, downloadTimeoutCancellationSource.Token).GetAwaiter().GetResult();
            }
            catch (TaskCanceledException)
            {
            }
        }

        public async Task<string> GetResponseFromServiceAsync(Uri uri, CancellationToken? cancelToken = null)
        {
            var response = await GetUriAsStringAsync(uri, cancelToken);

            return response;
        }

        public async Task<string> PostResponseFromServiceAsync(Uri uri, string requestBody, CancellationToken? cancelToken = null)
        {
            var response = await PostUriAsStringAsync(uri, requestBody, cancelToken);

            return response;
        }

        /// <summary>
        /// Decompresses gzip and deflate responses automatically, so callers always receive plain
        /// text.
        /// </summary>
        private static HttpClient InitHttpClient()
        {
            var httpClientHandler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };
            // When a system default proxy exists, requests use it with the current user's default
            // credentials.
            var webProxy = WebRequest.DefaultWebProxy;
            if (webProxy != null)
            {
                webProxy.Credentials = CredentialCache.DefaultCredentials;
                httpClientHandler.Proxy = webProxy;
                httpClientHandler.UseProxy = true;
            }

            // RestConfig.ResponseTimeout is read as milliseconds and limits every request made on
            // this client.
            var httpClient = new HttpClient(httpClientHandler)
            {
                Timeout = TimeSpan.FromMilliseconds(RestConfig.ResponseTimeout)
            };

            // Make HTTP Call looks like valid user, so far we need Origin and UserAgent header
            httpClient.DefaultRequestHeaders.Add("Origin", "https://www.intel.com/");
            // Default headers, including this User-Agent and a fixed Origin, go out with every
            // request.
            httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(UserAgent);
            httpClient.DefaultRequestHeaders.Add("X-Dsa-Identity", "DsaIntegrationBridge");

            return httpClient;
        }

        /// <summary>
        /// Uses the overload without a token when none is passed, so only the client timeout limits
        /// the request.
        /// </summary>
        private async Task<string> GetUriAsStringAsync(Uri uri, CancellationToken? cancelToken = null)
        {
            HttpResponseMessage response;
            if (cancelToken == null)
            {
                response = await _httpClient.GetAsync(uri);
            }
            else
            {
                response = await _httpClient.GetAsync(uri, (CancellationToken)cancelToken);
            }

            using (response)
            {
                // The body is read first, so a non-success status throws only after the body has
                // been read, and that body is then discarded.
                var responseContent = await response.Content.ReadAsStringAsync();
                response.EnsureSuccessStatusCode();
                return responseContent;
            }
        }

        private async Task<string> PostUriAsStringAsync(Uri uri, string requestBody, CancellationToken? cancelToken = null)
        {
            // Sends the body as UTF-8 JSON, which is the form the builder's ToJson output takes.
            var content = new StringContent(requestBody, System.Text.Encoding.UTF8, "application/json");

            HttpResponseMessage response;
            if (cancelToken == null)
            {
                response = await _httpClient.PostAsync(uri, content);
            }
            else
            {
                response = await _httpClient.PostAsync(uri, content, (CancellationToken)cancelToken);
            }

            using (response)
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                response.EnsureSuccessStatusCode();
                return responseContent;
            }
        }
    }
}
