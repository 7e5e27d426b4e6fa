/*
 * Relative paths for the event-collection and IP insights requests, resolved against each HTTP
 * client's base address.
 */
namespace EvriLix.Analytics;

/// <summary>
/// https://developers.google.com/analytics/devguides/collection/protocol/ga4
/// </summary>
internal static class ApiEndpoints
{
    public const string GA_SEND_EVENT = "mp/collect";
    public const string IP_INSIGHTS = "v1/helpers/ips/insights";
}
