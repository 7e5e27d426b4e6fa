using System.Net.Http;

namespace EvriLix.Api.Utility
{
    /// <summary>
    /// A client over the given handler, for the API classes that keep one client of their own.
    /// </summary>
    public static class HttpClientFactory
    {
        public static HttpClient Create(HttpMessageHandler handler) => new HttpClient(handler);
    }
}
