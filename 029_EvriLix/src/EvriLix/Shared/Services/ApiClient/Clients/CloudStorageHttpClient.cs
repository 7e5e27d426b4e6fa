/*
 * Typed HttpClient wrapper; the false flag stops disposal from reaching the handler.
 */
using System.Net.Http;

namespace EvriLix.Shared.Services.ApiClient.Clients;

public class CloudStorageHttpClient : HttpClient
{
    public CloudStorageHttpClient(HttpMessageHandler handler)
        : base(handler, false)
    {
    }
}
