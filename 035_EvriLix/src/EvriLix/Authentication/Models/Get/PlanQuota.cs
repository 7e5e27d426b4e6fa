/*
 * JSON model holding a plan quota as a 64-bit byte count.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Authentication.Models.Get;

internal class PlanQuota
{
    [JsonPropertyName("quota_in_bytes")]
    public required long QuotaInBytes { get; init; }
}
