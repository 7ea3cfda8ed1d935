/*
 * Parses a settings reply with a success flag, an error code and a URL. Only null input returns
 * null; an empty string reaches Deserialize, which throws JsonException.
 */
using DSAClientCommon.Config;
using System.Text.Json;
namespace DSAIntegration.Models.Internal;
public class SettingsResult
{
    public bool? Success { get; set; }
    public int? ErrorCode { get; set; }
    public string DsaUrl { get; set; } = null!;

    public static SettingsResult FromJson(string json)
    {
        SettingsResult result = null!;

        if (json != null)
        {
            result = JsonSerializer.Deserialize<SettingsResult>(json, RestConfig.JsonSerializerOptions)!;
        }

        return result;
    }
}
