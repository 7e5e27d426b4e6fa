/*
 * Its own HttpClient type; disposing it does not dispose the given handler.
 */
using System.Net.Http;

namespace EvriLix.Shared.Services.ApiClient.Clients;

public class BackendHttpClientSilent : HttpClient
{
    public BackendHttpClientSilent(HttpMessageHandler handler)
        : base(handler, false)
    {
    }
}
