/*
 * Supplies the fixed base URLs for the backend API, cloud storage and share links, and tells
 * whether a request URI targets the API host.
 */
namespace EvriLix.Shared;

public static class ApiHostHelper
{
    public static bool IsBackendApi(Uri uri)
    {
        var backendHost = new Uri(ApiHostHelper.GetApiUrl()).Host;
        // Only the hosts are compared, ignoring case, so scheme, port and path play no part.
        return uri.Host.Equals(backendHost, StringComparison.InvariantCultureIgnoreCase);
    }

    public static string GetApiUrl() =>
        "https://api.vault.example/";

    public static string GetCloudStorageUrl() =>
        "https://content-storage.vault.example/";

    public static string GetShareLinkUrl(string shareLinkId, string secret)
    {
        var baseUrl = "https://www.vault.example/transfer/";

        return $"{baseUrl}?linkshare={shareLinkId}&secret={secret}";
    }
}
