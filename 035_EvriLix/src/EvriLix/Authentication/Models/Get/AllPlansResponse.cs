/*
 * JSON model that exposes the plan's "quota" object as PlanQuota.
 */
using System.Text.Json.Serialization;

namespace EvriLix.Authentication.Models.Get;

internal class AllPlansResponse
{
    [JsonPropertyName("quota")]
    public required PlanQuota PlanQuota { get; init; }
}
