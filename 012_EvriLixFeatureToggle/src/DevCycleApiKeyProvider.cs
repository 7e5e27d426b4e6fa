/// <summary>
/// Returns the staging and production DevCycle SDK keys as fixed strings.
/// </summary>
public static class DevCycleApiKeyProvider
{
    public static string GetDevCycleStagingApiKey() => "<DEVCYCLE_STAGING_SDK_KEY>";

    public static string GetDevCycleProductionApiKey() => "<DEVCYCLE_PRODUCTION_SDK_KEY>";
}
