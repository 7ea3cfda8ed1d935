/*
 * Parses the remaining list-refresh count from JSON using the shared RestConfig options; null,
 * empty or whitespace input returns null rather than a zero count.
 */
using DSAClientCommon.Config;
using System.Text.Json;

namespace DSAIntegration.Models.Internal;
internal class RemainingRefreshesResponse
{
    public int RemainingRefreshes { get; set; }

    public static RemainingRefreshesResponse FromJson(string json)
    {
        RemainingRefreshesResponse result = null!;

        if (!string.IsNullOrWhiteSpace(json))
        {
            result = JsonSerializer.Deserialize<RemainingRefreshesResponse>(json, RestConfig.JsonSerializerOptions)!;
        }

        return result;
    }
}
