/*
 * Serializes one update id with camelCase names, building the options on each call; for example,
 * id 7 gives {"id":7}.
 */
using System.Text.Json;
namespace DSAIntegration.Models.Internal;

internal class UpdateIdRequest(uint updateId)
{
    public uint Id { get; set; } = updateId;

    public string ToJson()
    {
        var options = new JsonSerializerOptions()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        return JsonSerializer.Serialize(this, options);
    }
}
