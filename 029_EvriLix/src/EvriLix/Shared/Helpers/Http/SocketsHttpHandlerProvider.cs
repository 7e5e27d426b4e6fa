/*
 * Builds a new handler for outgoing HTTP requests on each call. The handler uses gzip and deflate
 * decompression and takes its pooled-connection idle and lifetime limits from HttpClientConstants.
 * It allows only TLS 1.2 or 1.3 and sends server certificates to the pinning callback in
 * CertificateValidationCallbackProvider.
 */
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using EvriLix.Shared.Constants;
using EvriLix.Shared.Core.Utils;

namespace EvriLix.Shared.Helpers.Http;

internal static class SocketsHttpHandlerProvider
{
    public static SocketsHttpHandler CreateDefaultSocketsHttpHandler() =>
        new SocketsHttpHandler
        {
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
            PooledConnectionIdleTimeout = HttpClientConstants.HTTP_CLIENT_POOLED_CONNECTION_IDLE_TIMEOUT,
            PooledConnectionLifetime = HttpClientConstants.HTTP_CLIENT_POOLED_CONNECTION_LIFETIME,
            SslOptions =
            {
                EnabledSslProtocols = SslProtocols.Tls13 | SslProtocols.Tls12,
                RemoteCertificateValidationCallback = CertificateValidationCallbackProvider.CertificateValidationCallBack
            }
        };
}
