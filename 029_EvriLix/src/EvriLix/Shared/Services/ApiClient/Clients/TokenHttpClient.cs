/*
 * HttpClient subtype only; disposal does not propagate to the supplied handler.
 */
using System.Net.Http;

namespace EvriLix.Shared.Services.ApiClient.Clients;

public class TokenHttpClient : HttpClient
{
    public TokenHttpClient(HttpMessageHandler handler)
        : base(handler, false)
    {
    }
}
