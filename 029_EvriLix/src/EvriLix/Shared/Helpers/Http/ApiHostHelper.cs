namespace EvriLix.Shared.Helpers.Http;

public static class ApiHostHelper
{
    /// <summary>
    /// Host comparison ignores case and port.
    /// </summary>
    public static bool IsBackendApi(Uri uri)
    {
        string host = new Uri(GetApiUrl()).Host;
        return uri.Host.Equals(host, StringComparison.InvariantCultureIgnoreCase);
    }

    public static string GetApiUrl()
    {
        return "https://api.vault-service.example/";
    }

    public static string GetCloudStorageUrl()
    {
        return "https://api.cloudstorage.global.vault-service.example/";
    }

    /// <summary>
    /// Secret is placed in the query string without escaping.
    /// </summary>
    public static string GetLinkshareUrl(string linkshareId, string secret)
    {
        string url = "https://www.vault-service.example/transfer/";
        return $"{url}?linkshare={linkshareId}&secret={secret}";
    }
}
