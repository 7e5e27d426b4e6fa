/*
 * Holds the Measurement Protocol identifiers and the relative endpoint paths that the analytics
 * API service combines into request URLs.
 */
namespace EvriLix.Analytics.Constants;

internal static class AnalyticsConstants
{
    public const string MEASUREMENT_ID = "<MEASUREMENT_ID>";
    public const string API_SECRET = "<API_SECRET>";
}

internal static class ApiEndpoints
{
    public const string GA_SEND_EVENT = "mp/collect";

    public const string IP_INSIGHTS = "v1/helpers/ips/insights";
}
