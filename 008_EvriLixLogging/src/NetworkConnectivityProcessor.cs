using Bugsnag.Payload;
using Windows.Networking.Connectivity;

namespace EvriLix.Logging;

/// <summary>
/// Adds the current internet connectivity level to each report.
/// </summary>
class NetworkConnectivityProcessor : IBugsnagReportProcessor
{
    public bool ShouldProcess() => true;

    public void UpdateReport(Report report)
    {
        report.Event.Metadata["Network connectivity"] = GetConnectivity();
    }

    private static string GetConnectivity()
    {
        try
        {
            ConnectionProfile internetConnectionProfile = NetworkInformation.GetInternetConnectionProfile();
            // No internet profile is reported as None rather than as a failure.
            return internetConnectionProfile == null ? NetworkConnectivityLevel.None.ToString() : internetConnectionProfile.GetNetworkConnectivityLevel().ToString();
        }
        catch
        {
            // In some cases internet connection data can't be retrivied, because of lack of capabilities, therefore
            // we default to this - we don't want processor to crash when generating report and date is not so crucial to us in this case
            return "Unknown";
        }
    }
}
