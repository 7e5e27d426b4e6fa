/*
 * The caller's own storage quota, read from the quota endpoint as three long values: available,
 * used and limit.
 */
using System.Text.Json.Serialization;

namespace EvriLix.CloudStorage.Models.Responses;

internal class GetQuotaResponse
{
    [JsonPropertyName("available")]
    public required long Available { get; init; }

    [JsonPropertyName("used")]
    public required long Used { get; init; }

    [JsonPropertyName("limit")]
    public required long Limit { get; init; }
}
