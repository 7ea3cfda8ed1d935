/*
 * Wraps the list of install progress records returned by the service and converts it to and from
 * JSON text.
 */
using DSAClientCommon.Config;
using System.Collections.Generic;
using System.Text.Json;

namespace DSAClientCommon.Models
{
    public class AllInstallsStatus
    {
        public List<InstallStatus>? Installs { get; set; }

        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }

        public static AllInstallsStatus? FromJson(string json)
        {
            AllInstallsStatus? result = null;
            // Null, empty or whitespace-only input returns null without calling the deserializer,
            // unlike AllDownloadsStatus, which only guards against null; malformed text still
            // throws a JsonException.
            if (!string.IsNullOrWhiteSpace(json))
            {
                result = JsonSerializer.Deserialize<AllInstallsStatus>(json, RestConfig.JsonSerializerOptions) ?? default;
            }
            return result;
        }
    }
}
