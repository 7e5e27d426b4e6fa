/*
 * Holds the plan quota size, read from quota_in_bytes as a long.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Authentication
{
    class PlanQuota
    {
        [JsonPropertyName("quota_in_bytes")]
        public required long QuotaInBytes { get; init; }
    }
}
