/*
 * Builds every service URI from the service host, the port found by RestClient, the base API path
 * and a command path, all taken from RestConfig. Each query string ends with the source parameter
 * that carries this assembly's version. POST endpoints also return their JSON body through an out
 * parameter, so the caller gets the URI and the body in one call and passes both to
 * PostResponseFromServiceAsync.
 */
using DSAClientCommon.Config;
using DSAClientCommon.Models;
using DSAClientCommon.Models.Enums;
using DSAIntegration.Models.Internal;
using System.Reflection;

namespace DSAIntegration.Clients
{
    internal static class RestClientRequestBuilder
    {
        /// <summary>
        /// Sends the fixed RestConfig.PingSendValue as id. RestClient then checks that the reply's
        /// Id equals PingReturnValue before it accepts the port.
        /// </summary>
        public static Uri PingRequest(int port)
        {
            var urlString =
                $"{RestConfig.ServiceHttpHost}:{port}{RestConfig.BaseApiPath}{RestConfig.PingCommand}?" +
                $"id={RestConfig.PingSendValue}&" +
                $"{GetSourceParameter()}";

            return new Uri(urlString);
        }

        /// <summary>
        /// The language and country strings are placed into the query exactly as given. For
        /// example, "en" and "US" produce "?language=en&amp;country=US&amp;" followed by the source
        /// parameter.
        /// </summary>
        public static Uri ScanRequest(int port, string language, string country)
        {
            var urlString =
                $"{RestConfig.ServiceHttpHost}:{port}{RestConfig.BaseApiPath}{RestConfig.ScanCommand}?" +
                $"language={language}&" +
                $"country={country}&" +
                $"{GetSourceParameter()}";

            return new Uri(urlString);
        }

        /// <summary>
        /// Same query as ScanRequest, but it targets the refresh command. Scan selects this one
        /// when the caller forces a refresh.
        /// </summary>
        public static Uri ScanRefreshRequest(int port, string language, string country)
        {
            var urlString =
                $"{RestConfig.ServiceHttpHost}:{port}{RestConfig.BaseApiPath}{RestConfig.ScanRefreshCommand}?" +
                $"language={language}&" +
                $"country={country}&" +
                $"{GetSourceParameter()}";

            return new Uri(urlString);
        }

        public static Uri GetRemainingRefreshesRequest(int port)
        {
            var urlString =
                $"{RestConfig.ServiceHttpHost}:{port}{RestConfig.BaseApiPath}{RestConfig.RemainingRefreshesCommand}?" +
                $"{GetSourceParameter()}";

            return new Uri(urlString);
        }

        public static Uri GetSettingsRequest(int port, string language, string country)
        {
            var urlString =
                $"{RestConfig.ServiceHttpHost}:{port}{RestConfig.BaseApiPath}{RestConfig.SettingsGetCommand}?" +
                $"language={language}&" +
                $"country={country}&" +
                $"{GetSourceParameter()}";

            return new Uri(urlString);
        }

        /// <summary>
        /// The URI carries only the source parameter, and the settings travel in the serialized
        /// body.
        /// </summary>
        public static Uri SetSettingsRequest(int port, ClientSetting clientSetting, out string requestBody)
        {
            requestBody = clientSetting.ToJson();

            var urlString =
                $"{RestConfig.ServiceHttpHost}:{port}{RestConfig.BaseApiPath}{RestConfig.SettingsSetCommand}?" +
                $"{GetSourceParameter()}";

            return new Uri(urlString);
        }

        public static Uri GetAfterInstallScanRequest(int port)
        {
            var urlString =
                $"{RestConfig.ServiceHttpHost}:{port}{RestConfig.BaseApiPath}{RestConfig.AfterInstallScanCommand}?" +
                $"{GetSourceParameter()}";

            return new Uri(urlString);
        }

        /// <summary>
        /// Wraps the single id in an UpdateIdsRequest, the same type that install uses, so both
        /// endpoints receive bodies of the same form.
        /// </summary>
        public static Uri GetDownloadRequest(int port, uint updateId, out string requestBody)
        {
            var requestData = new UpdateIdsRequest(updateId);
            requestBody = requestData.ToJson();

            var urlString =
                $"{RestConfig.ServiceHttpHost}:{port}{RestConfig.BaseApiPath}{RestConfig.DownloadCommand}?" +
                $"{GetSourceParameter()}";

            return new Uri(urlString);
        }

        public static Uri GetDownloadProgressRequest(int port)
        {
            var urlString =
                $"{RestConfig.ServiceHttpHost}:{port}{RestConfig.BaseApiPath}{RestConfig.DownloadProgressCommand}?" +
                $"{GetSourceParameter()}";

            return new Uri(urlString);
        }

        /// <summary>
        /// Uses UpdateIdRequest rather than UpdateIdsRequest, so the body of a cancel request has
        /// its own form, separate from the download and install bodies.
        /// </summary>
        public static Uri GetCancelDownloadRequest(int port, uint updateId, out string requestBody)
        {
            var requestData = new UpdateIdRequest(updateId);
            requestBody = requestData.ToJson();

            var urlString =
                $"{RestConfig.ServiceHttpHost}:{port}{RestConfig.BaseApiPath}{RestConfig.CancelDownloadCommand}?" +
                $"{GetSourceParameter()}";

            return new Uri(urlString);
        }

        /// <summary>
        /// The install mode travels in the body together with the id, not in the query string.
        /// </summary>
        public static Uri GetInstallRequest(int port, uint updateId, InstallMode installMode, out string requestBody)
        {
            var requestData = new UpdateIdsRequest(updateId, installMode);
            requestBody = requestData.ToJson();

            var urlString =
                $"{RestConfig.ServiceHttpHost}:{port}{RestConfig.BaseApiPath}{RestConfig.InstallCommand}?" +
                $"{GetSourceParameter()}";

            return new Uri(urlString);
        }

        public static Uri GetInstallProgressRequest(int port)
        {
            var urlString =
                $"{RestConfig.ServiceHttpHost}:{port}{RestConfig.BaseApiPath}{RestConfig.InstallProgressCommand}?" +
                $"{GetSourceParameter()}";

            return new Uri(urlString);
        }

        /// <summary>
        /// Produces "name=version" from RestConfig.SourceParameter and the executing assembly's
        /// version, so the service sees which build of the library sent the request.
        /// </summary>
        static string GetSourceParameter()
        {
            return $"{RestConfig.SourceParameter}={Assembly.GetExecutingAssembly().GetName().Version}";
        }
    }
}
