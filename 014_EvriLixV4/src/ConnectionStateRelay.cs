/*
 * Forwards online/offline state to the session manager from two sources: verified connectivity
 * changes, subscribed to once in the constructor, and MediatR ApplicationStateChanged
 * notifications. Both paths end in NotifyNetworkChanged with a bool. Failures on the connectivity
 * path are logged at debug level and swallowed. Failures in Handle propagate to the MediatR
 * publisher.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using R3;

namespace EvriLix.V4;

/// <summary>
/// Relays network state to the ralveria session.
///   - <see cref="IConnectivityManager.NetworkChangeVerified"/> notifies ralveria of verified
///     online / offline changes.
///   - <see cref="ApplicationStateChanged"/> notifies ralveria when the application enters or
///     leaves the connection-lost state.
/// </summary>
internal class ConnectionStateRelay :
    INotificationHandler<ApplicationStateChanged>
{
    private readonly IRalveRiaSessionManager _sessionManager;
    private readonly ILogger<ConnectionStateRelay> _logger;

    public ConnectionStateRelay(
        IRalveRiaSessionManager sessionManager,
        IConnectivityManager connectivityManager,
        EvriLix.Shared.Contracts.IExceptionHandler<ConnectionStateRelay> exceptionHandler,
        ILogger<ConnectionStateRelay> logger)
    {
        _sessionManager = sessionManager;
        _logger = logger;

        // With AwaitOperation.Drop, a change that arrives while an earlier notification is still
        // awaiting is discarded rather than queued. Because of the catch, a failed call never
        // faults the stream.
        connectivityManager.NetworkChangeVerified
            .SelectAwait(async (isOnline, _) =>
            {
                _logger.LogDebug("Network change verified (online: {IsOnline}), notifying ralveria", isOnline);
                try
                {
                    await sessionManager.NotifyNetworkChanged(isOnline);
                }
                catch (Exception ex)
                {
                    // Session may not be active yet
                    _logger.LogDebug(ex, "Failed to notify ralveria about network change (session may not be active)");
                }
            }, AwaitOperation.Drop, true, false, -1)
            .SubscribeHandled(exceptionHandler);
    }

    public async Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
    {
        // Entering ConnectionLost sends false; leaving it for any other state sends true; other
        // transitions send nothing. If both old and new states are ConnectionLost, the first
        // branch wins and false is sent.
        if (notification.NewState == AppState.ConnectionLost)
        {
            _logger.LogDebug("Relaying to ralveria connection loss");
            await _sessionManager.NotifyNetworkChanged(false);
        }
        else if (notification.OldState == AppState.ConnectionLost)
        {
            _logger.LogDebug("Relaying to ralveria connection restored");
            await _sessionManager.NotifyNetworkChanged(true);
        }
    }
}
