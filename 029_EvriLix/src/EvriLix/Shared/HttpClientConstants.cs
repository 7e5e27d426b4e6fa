/*
 * Supplies values for configuring HTTP clients: a User-Agent string carrying the app and OS
 * versions, two request timeouts, and idle and lifetime limits for pooled connections.
 */
using EvriLix.Shared.Core;

namespace EvriLix.Shared;

internal static class HttpClientConstants
{
    /// <summary>
    /// Built once, when the type is first initialized, so the version and OS text stay fixed for
    /// the life of the process.
    /// </summary>
    public static readonly string USER_AGENT_HEADER_VALUE = $"EvriLix Windows (regular/{CoreSettings.Version}) {Environment.OSVersion}";
    public static readonly TimeSpan HTTP_CLIENT_REQUEST_TIMEOUT = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan DEFAULT_HTTP_CLIENT_REQUEST_TIMEOUT = TimeSpan.FromMinutes(30);
    internal static readonly TimeSpan HTTP_CLIENT_POOLED_CONNECTION_IDLE_TIMEOUT = TimeSpan.FromMinutes(1);
    internal static readonly TimeSpan HTTP_CLIENT_POOLED_CONNECTION_LIFETIME = TimeSpan.FromMinutes(5);
}
