/*
 * Wraps one update id in a one-item Ids list and serializes it with the shared RestConfig options.
 */
using DSAClientCommon.Config;
using DSAClientCommon.Models.Enums;
using System.Text.Json;

namespace DSAIntegration.Models.Internal;

internal class UpdateIdsRequest
{
    public List<uint> Ids { get; set; }
    public InstallMode Mode { get; set; }

    /// <summary>
    /// With this constructor, Mode stays at the enum's default value.
    /// </summary>
    public UpdateIdsRequest(uint updateId)
    {
        Ids = [updateId];
    }

    public UpdateIdsRequest(uint updateId, InstallMode installMode)
    {
        Ids = [updateId];
        Mode = installMode;
    }

    public string ToJson()
    {
        return JsonSerializer.Serialize(this, RestConfig.JsonSerializerOptions);
    }
}
