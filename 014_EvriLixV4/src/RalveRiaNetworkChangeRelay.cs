/*
 * Subscribes once to verified connectivity changes and passes each online/offline flag to the
 * ralveria session manager. Notification failures are logged and swallowed inside the projection
 * so the subscription keeps running. Anything else that reaches the stream goes to the injected
 * exception handler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using R3;

namespace EvriLix.V4;

/// <summary>
/// Forwards verified network-change events from <see cref="IConnectivityManager"/>
/// to ralveria's <see cref="IRalveRiaSessionManager.NotifyNetworkChanged"/>.
/// </summary>
internal sealed class RalveRiaNetworkChangeRelay : IRalveRiaNetworkChangeRelay
{
    private readonly IConnectivityManager _connectivity;
    private readonly IRalveRiaSessionManager _sessionManager;
    private readonly IExceptionHandler<RalveRiaNetworkChangeRelay> _exceptionHandler;
    private readonly ILogger<RalveRiaNetworkChangeRelay> _logger;
    /// <summary>
    /// Start guard: it is 0 until the first Start call and 1 from then on for the life of the
    /// object.
    /// </summary>
    private int _started;

    public RalveRiaNetworkChangeRelay(
        IConnectivityManager connectivity,
        IRalveRiaSessionManager sessionManager,
        IExceptionHandler<RalveRiaNetworkChangeRelay> exceptionHandler,
        ILogger<RalveRiaNetworkChangeRelay> logger)
    {
        _connectivity = connectivity;
        _sessionManager = sessionManager;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
    }

    public void Start()
    {
        // Interlocked.Exchange makes the check and the set one atomic step, so concurrent or
        // repeated Start calls subscribe only once. Without it, each call would add another
        // subscription and ralveria would be notified several times per change.
        if (Interlocked.Exchange(ref _started, 1) == 1)
        {
            return;
        }

        _connectivity.NetworkChangeVerified
            .SelectAwait(async (online, _) =>
            {
                _logger.LogDebug("Network change (online: {Online}) — notifying ralveria", online);
                // Caught here so that a failing notification does not end the subscription. That
                // change is then simply not delivered.
                try
                {
                    await _sessionManager.NotifyNetworkChanged(online).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "NotifyNetworkChanged failed (session may not be active)");
                }

                // AwaitOperation.Drop ignores changes that arrive while a notification is still
                // awaited, so only the change in flight reaches ralveria.
                return online;
            }, AwaitOperation.Drop, false, false, -1)
            .SubscribeHandled(_exceptionHandler);
    }
}
