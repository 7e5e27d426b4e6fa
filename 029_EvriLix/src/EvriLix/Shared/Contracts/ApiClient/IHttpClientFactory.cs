/*
 * Declares a factory that builds each typed HTTP client, one method per client; every client
 * except the analytics one is built from an Autofac IComponentContext passed in by the caller.
 */
using Autofac;

using EvriLix.Shared;

namespace EvriLix.Shared.Contracts.ApiClient;

internal interface IHttpClientFactory
{
    AnalyticsHttpClient CreateAnalyticsHttpClient();

    CloudStorageHttpClient CreateCloudStorageHttpClient(IComponentContext context);

    BackendHttpClient CreateDefaultBackEndHttpClient(IComponentContext context);

    BackendHttpClientSilent CreateSilentBackendHttpClient(IComponentContext context);

    TokenHttpClient CreateTokenHttpClient(IComponentContext context);

    DefaultHttpClient CreateDefaultHttpClient(IComponentContext context);
}
