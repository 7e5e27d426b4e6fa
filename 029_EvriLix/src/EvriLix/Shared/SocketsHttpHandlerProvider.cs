/*
 * Builds the HTTP handler with gzip and deflate decompression, pooled-connection timeouts, TLS 1.2
 * or 1.3 only, and per-host certificate pinning.
 */
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Authentication;

namespace EvriLix.Shared;

internal static class SocketsHttpHandlerProvider
{
    public static SocketsHttpHandler CreateDefaultSocketsHttpHandler()
    {
        var socketsHttpHandler = new SocketsHttpHandler() {
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
            PooledConnectionIdleTimeout = HttpClientConstants.HTTP_CLIENT_POOLED_CONNECTION_IDLE_TIMEOUT,
            PooledConnectionLifetime = HttpClientConstants.HTTP_CLIENT_POOLED_CONNECTION_LIFETIME,
        };
        socketsHttpHandler.SslOptions = new()
        {
            EnabledSslProtocols  = SslProtocols.Tls12 | SslProtocols.Tls13,
        };
        // The callback is set after SslOptions is replaced; assigning it before the new options
        // object would lose it.
        socketsHttpHandler.SslOptions.RemoteCertificateValidationCallback = CertificateValidationCallbackProvider.CertificateValidationCallBack;
        // Certificate pinning is done manually based on the host to thumbprint map.

        return socketsHttpHandler;
    }
}
