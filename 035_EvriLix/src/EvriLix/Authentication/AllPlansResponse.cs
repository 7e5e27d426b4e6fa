/*
 * Response shape whose only field is the plan quota, read from the "quota" key.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Authentication
{
    class AllPlansResponse
    {
        [JsonPropertyName("quota")]
        public required PlanQuota PlanQuota { get; init; }
    }
}
