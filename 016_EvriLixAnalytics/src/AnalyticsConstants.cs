/*
 * Holds the measurement id and API secret that go into the query string of the event-collection
 * request URL.
 */
namespace EvriLix.Analytics;

/// <summary>
/// https://developers.google.com/analytics/devguides/collection/protocol/ga4
/// </summary>
internal static class AnalyticsConstants
{
    public const string MEASUREMENT_ID = "<MEASUREMENT_ID>";

    public const string API_SECRET = "<API_SECRET>";
}
