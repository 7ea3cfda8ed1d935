/*
 * Parses a ping reply carrying an Id; FromJson returns null for null, empty or whitespace input
 * instead of calling the deserializer.
 */
using DSAClientCommon.Config;
using System.Text.Json;

namespace DSAIntegration.Models.Internal;
internal class PingResponse
{
    public int Id { get; set; }

    public static PingResponse FromJson(string json)
    {
        PingResponse result = null!;

        if (!string.IsNullOrWhiteSpace(json))
        {
            result = JsonSerializer.Deserialize<PingResponse>(json, RestConfig.JsonSerializerOptions)!;
        }

        return result;
    }
}
