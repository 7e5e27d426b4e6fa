/*
 * Builds each typed HttpClient over one shared SocketsHttpHandler, resolving the handlers for its
 * pipeline from the given Autofac context. The chains differ per client: cloud storage and both
 * backend clients get retry, unauthorized, token, certificate and logging handlers; the token
 * client gets only retry, certificate and logging; the default client only retry; the analytics
 * client none. Logging handlers are resolved with the client's full type name as their logger
 * name.
 */
using Autofac;
using EvriLix.Shared.Contracts.ApiClient;
using EvriLix.Shared.Core.Extensions.Http;
using EvriLix.Shared;
using EvriLix.Shared.Services.ApiClient.Handlers;
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace EvriLix.Shared.Services.ApiClient;

internal class HttpClientFactory : IHttpClientFactory
{
    /// <summary>
    /// Shared by every client; the clients pass false to HttpClient, so disposing one leaves the
    /// handler open for the rest.
    /// </summary>
    private readonly SocketsHttpHandler _socketsHttpHandler;

    public HttpClientFactory(SocketsHttpHandler socketsHttpHandler)
    {
        _socketsHttpHandler = socketsHttpHandler;
    }

    public CloudStorageHttpClient CreateCloudStorageHttpClient(IComponentContext context)
    {
        // Handlers are handed to CreatePipeline in this order, over the shared socket handler.
        return new CloudStorageHttpClient(_socketsHttpHandler.CreatePipeline(
            context.Resolve<RequestRetryHandler>(),
            context.Resolve<UnauthorizedHandler>(),
            context.Resolve<TokenHandler>(),
            context.Resolve<CertificateExpirationHandler>(),
            context.Resolve<LoggingHandler>(new TypedParameter(typeof(string), typeof(CloudStorageHttpClient).FullName!)))
        )
        {
            // Unlike the backend clients, no User-Agent header is added here.
            BaseAddress = new Uri(ApiHostHelper.GetCloudStorageUrl()),
            DefaultRequestHeaders =
            {
                Accept = { new MediaTypeWithQualityHeaderValue("application/json") },
            },
            Timeout = HttpClientConstants.HTTP_CLIENT_REQUEST_TIMEOUT,
        };
    }

    /// <summary>
    /// Backend and silent backend clients are configured identically; only their type and logger
    /// name differ.
    /// </summary>
    public BackendHttpClient CreateDefaultBackEndHttpClient(IComponentContext context)
        => CreateBackEndClient(context);

    public BackendHttpClientSilent CreateSilentBackendHttpClient(IComponentContext context)
        => CreateBackEndSilentClient(context);

    private BackendHttpClient CreateBackEndClient(IComponentContext context)
    {
        var client = new BackendHttpClient(_socketsHttpHandler.CreatePipeline(
            context.Resolve<RequestRetryHandler>(),
            context.Resolve<UnauthorizedHandler>(),
            context.Resolve<TokenHandler>(),
            context.Resolve<CertificateExpirationHandler>(),
            context.Resolve<LoggingHandler>(new TypedParameter(typeof(string), typeof(BackendHttpClient).FullName!)))
        )
        {
            // Both backend clients target the API URL, the same base the token client uses.
            BaseAddress = new Uri(ApiHostHelper.GetApiUrl()),
            DefaultRequestHeaders =
            {
                Accept = { new MediaTypeWithQualityHeaderValue("application/json") },
            },
        };

        // Both backend clients and the token client send this User-Agent value.
        client.DefaultRequestHeaders.UserAgent.ParseAdd(HttpClientConstants.USER_AGENT_HEADER_VALUE);
        client.Timeout = HttpClientConstants.HTTP_CLIENT_REQUEST_TIMEOUT;

        return client;
    }

    private BackendHttpClientSilent CreateBackEndSilentClient(IComponentContext context)
    {
        var client = new BackendHttpClientSilent(_socketsHttpHandler.CreatePipeline(
            context.Resolve<RequestRetryHandler>(),
            context.Resolve<UnauthorizedHandler>(),
            context.Resolve<TokenHandler>(),
            context.Resolve<CertificateExpirationHandler>(),
            context.Resolve<LoggingHandler>(new TypedParameter(typeof(string), typeof(BackendHttpClientSilent).FullName!)))
        )
        {
            BaseAddress = new Uri(ApiHostHelper.GetApiUrl()),
            DefaultRequestHeaders =
            {
                Accept = { new MediaTypeWithQualityHeaderValue("application/json") },
            },
        };

        client.DefaultRequestHeaders.UserAgent.ParseAdd(HttpClientConstants.USER_AGENT_HEADER_VALUE);
        client.Timeout = HttpClientConstants.HTTP_CLIENT_REQUEST_TIMEOUT;

        return client;
    }

    public TokenHttpClient CreateTokenHttpClient(IComponentContext context)
    {
        // There is no token or unauthorized handler, so these requests carry no bearer header from
        // TokenHandler, and a 401 publishes no unauthenticated message.
        var client = new TokenHttpClient(_socketsHttpHandler.CreatePipeline(
            context.Resolve<RequestRetryHandler>(),
            context.Resolve<CertificateExpirationHandler>(),
            context.Resolve<LoggingHandler>(new TypedParameter(typeof(string), typeof(TokenHttpClient).FullName!)))
        )
        {
            BaseAddress = new Uri(ApiHostHelper.GetApiUrl()),
            DefaultRequestHeaders =
            {
                Accept = { new MediaTypeWithQualityHeaderValue("application/json") },
            },
        };

        client.DefaultRequestHeaders.UserAgent.ParseAdd(HttpClientConstants.USER_AGENT_HEADER_VALUE);
        client.Timeout = HttpClientConstants.HTTP_CLIENT_REQUEST_TIMEOUT;

        return client;
    }

    public AnalyticsHttpClient CreateAnalyticsHttpClient()
    {
        // Uses the shared handler directly, so analytics requests get no retry, logging or
        // certificate handling.
        return new AnalyticsHttpClient(_socketsHttpHandler)
        {
            BaseAddress = new Uri("https://www.google-analytics.com/"),
            DefaultRequestHeaders =
            {
                Accept = { new MediaTypeWithQualityHeaderValue("application/json") },
            },
            Timeout = HttpClientConstants.HTTP_CLIENT_REQUEST_TIMEOUT,
        };
    }

    public DefaultHttpClient CreateDefaultHttpClient(IComponentContext context)
    {
        return new DefaultHttpClient(_socketsHttpHandler.CreatePipeline(
            context.Resolve<RequestRetryHandler>())
        )
        {
            // No BaseAddress, so requests must use absolute URIs; this client also takes the
            // separate default timeout constant.
            DefaultRequestHeaders =
            {
                Accept = { new MediaTypeWithQualityHeaderValue("application/json") },
            },
            Timeout = HttpClientConstants.DEFAULT_HTTP_CLIENT_REQUEST_TIMEOUT,
        };
    }
}
