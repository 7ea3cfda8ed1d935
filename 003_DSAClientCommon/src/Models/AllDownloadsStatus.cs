/*
 * Wraps the list of download progress records returned by the service and converts it to and from
 * JSON text.
 */
using DSAClientCommon.Config;
using System.Collections.Generic;
using System.Text.Json;

namespace DSAClientCommon.Models
{
    public class AllDownloadsStatus
    {
        public List<DownloadStatus>? Downloads { get; set; }

        /// <summary>
        /// Uses default serializer options, so property names come out as declared, in PascalCase;
        /// FromJson still reads them because the shared options ignore case.
        /// </summary>
        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }

        public static AllDownloadsStatus? FromJson(string json)
        {
            AllDownloadsStatus? result = null;
            // Only null input yields null here; an empty or malformed string goes to the
            // deserializer, which throws a JsonException.
            if (json != null)
            {
                result = JsonSerializer.Deserialize<AllDownloadsStatus>(json, RestConfig.JsonSerializerOptions) ?? default;
            }
            return result;
        }
    }
}
