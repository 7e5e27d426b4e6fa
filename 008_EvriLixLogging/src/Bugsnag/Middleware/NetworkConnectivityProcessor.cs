using Bugsnag.Payload;
using EvriLix.Logging.Bugsnag.Contracts;
using Windows.Networking.Connectivity;

namespace EvriLix.Logging.Bugsnag.Middleware;

class NetworkConnectivityProcessor : IBugsnagReportProcessor
{
    public bool ShouldProcess()
    {
        return true;
    }

    public void UpdateReport(Report report)
    {
        report.Event.Metadata["Network connectivity"] = GetConnectivity();
    }

    /// <summary>
    /// Returns a NetworkConnectivityLevel name, "None" when there is no internet profile, or
    /// "Unknown" when the Windows API call throws.
    /// </summary>
    private static string GetConnectivity()
    {
        try
        {
            ConnectionProfile? internetProfile = NetworkInformation.GetInternetConnectionProfile();
            return internetProfile == null
                ? NetworkConnectivityLevel.None.ToString()
                : internetProfile.GetNetworkConnectivityLevel().ToString();
        }
        catch
        {
            // To stay super safe and catch things like "RPC server is unavailable." and other rare ones that we don't expect
            return "Unknown";
        }
    }
}
