/*
 * Receives callbacks from ralveria and republishes them as R3 observables for the rest of the
 * application. Node, access, invitation and cache-update callbacks each push into their own
 * Subject, and access changes feed two subjects. The constructor subscribes to cache updates to
 * count updates in flight, setting the CacheUpdating sync state only when that count moves between
 * zero and non-zero. Background errors are sorted by code into log levels, and unknown codes go to
 * the exception handler. An unauthorized callback tries to renew the token and publishes
 * UserUnauthenticatedMessage through MediatR if renewal fails.
 */
using MediatR;

using Microsoft.Extensions.Logging;

using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

using R3;
using Unit = R3.Unit;

namespace EvriLix.V4;

public class RalveRiaEventReceiver : IRalveRiaEventReceiver, IRalveRiaChangesSource, EvriLix.Shared.Contracts.Sharing.IRalveRiaChangesSource
{
    private readonly ITokenRenewService _tokenRenewService;
    private readonly IMediator _mediator;
    private readonly ILogger<RalveRiaEventReceiver> _logger;
    private readonly IExceptionHandler<RalveRiaEventReceiver> _exceptionHandler;

    /// <summary>
    /// These subjects do not replay, so a subscriber only sees notifications raised after it
    /// subscribes.
    /// </summary>
    private readonly Subject<RalveRiaNotification> _updateSubject = new();
    private readonly Subject<Unit> _invitationsSubject = new();
    private readonly Subject<RalveRiaNotification> _preAccessSubject = new();
    private readonly Subject<RalveRiaNotification> _accessSubject = new();
    private readonly Subject<CacheUpdateEvent> _cacheUpdatesSubject = new();

    public RalveRiaEventReceiver(
        ITokenRenewService tokenRenewService,
        IMediator mediator,
        IApplicationStateManager appStateManager,
        ILogger<RalveRiaEventReceiver> logger,
        IExceptionHandler<RalveRiaEventReceiver> exceptionHandler)
    {
        _tokenRenewService = tokenRenewService;
        _mediator = mediator;
        _logger = logger;
        _exceptionHandler = exceptionHandler;

        // Each update adds 1 at once and subtracts 1 when its Progress stream completes. For
        // example, two overlapping updates give counts 1, 2, 1, 0, which map to true, true, true,
        // false, and DistinctUntilChanged reduces these to one true and one false. Math.Max keeps
        // the count from going below zero. Progress items add 0 and are dropped as repeats. The
        // sequential await keeps ChangeSyncState calls in order, so a false cannot overtake the
        // true before it.
        _cacheUpdatesSubject
            .SelectMany(
                evt => evt.Progress
                    .Select(_ => 0) // on progress: count += 0
                    .Prepend(1) // immediate: count += 1
                    .Append(-1)) // on complete: count += -1
            .Scan(0, (count, delta) => Math.Max(0, count + delta))
            .Select(count => count > 0)
            .DistinctUntilChanged()
            .SelectAwait(
                async (isUpdating, ct) => await appStateManager
                        .ChangeSyncState(SyncState.CacheUpdating, isUpdating)
                        .ConfigureAwait(false),
                AwaitOperation.Sequential,
                configureAwait: false)
            .SubscribeHandled(exceptionHandler);
    }

    public Observable<RalveRiaNotification> UpdatedItemObservable => _updateSubject;

    public Observable<Unit> InvitationsChangedObservable => _invitationsSubject;

    public Observable<RalveRiaNotification> PreAccessChangedObservable => _preAccessSubject;

    public Observable<RalveRiaNotification> AccessChangedObservable => _accessSubject;

    public Observable<CacheUpdateEvent> CacheUpdatesObservable => _cacheUpdatesSubject;

    public void NodesUpdated(Guid journalId)
    {
        // Each call creates a new notification that carries only the changed journal's id.
        _updateSubject.OnNext(new RalveRiaNotification { ChangedJournal = journalId });
    }

    public void AccessUpdated(Guid journalId)
    {
        var notification = new RalveRiaNotification { ChangedJournal = journalId };
        // The same notification instance goes to pre-access subscribers before access subscribers.
        _preAccessSubject.OnNext(notification);
        _accessSubject.OnNext(notification);
    }

    public void CacheUpdateStarted(CacheUpdateEvent cacheUpdate)
    {
        // Each event raised here adds one to the in-flight count kept by the constructor's
        // pipeline.
        _cacheUpdatesSubject.OnNext(cacheUpdate);
    }

    public void InvitationsUpdated()
    {
        _invitationsSubject.OnNext(Unit.Default);
    }

    public void BackgroundError(RalveRiaException exception)
    {
        switch (exception.Code)
        {
            case RalveRiaErrorCode.ClockSkew:
                _logger.LogWarning("ralveria background task failed due to clock skew: {Message}", exception.Message);
                break;

            // These codes are treated as transient and logged only at Information level, so they
            // never reach the exception handler.
            case RalveRiaErrorCode.BlobNotReady:
            case RalveRiaErrorCode.BlobIntegrityCheckFailed:
            case RalveRiaErrorCode.BlobNotFound:
            case RalveRiaErrorCode.RefreshFailed:
            case RalveRiaErrorCode.RefreshTokenNotYetUsable:
            case RalveRiaErrorCode.WebSocketFailed:
            case RalveRiaErrorCode.InvalidToken:
            case RalveRiaErrorCode.JournalKeychainUnreachable:
            case RalveRiaErrorCode.InsufficientStorage:
            case RalveRiaErrorCode.CacheObjectNotFound:
            case RalveRiaErrorCode.OrdinalNotFound:
                _logger.LogInformation(
                    "Transient ralveria background error [{Code}]: {Message}",
                    exception.Code,
                    exception.Message);
                break;

            case RalveRiaErrorCode.RefreshTokenExpired:
                _logger.LogInformation("ralveria background task hit an expired token: {Message}", exception.Message);
                break;

            // These failures are logged as warnings with their code, and none of them reaches the
            // exception handler.
            case RalveRiaErrorCode.Operational:
            case RalveRiaErrorCode.ApiError:
            case RalveRiaErrorCode.Conflict:
            case RalveRiaErrorCode.BackendError:
                _logger.LogWarning(
                    "ralveria background task failed [{Code}]: {Message}",
                    exception.Code,
                    exception.Message);
                break;

            // Any code not listed above is reported as an error through the exception handler.
            default:
                _exceptionHandler.HandleAsError(exception, "RalveRia exception received through notification.");
                break;
        }
    }

    /// <summary>
    /// Because the method is async void, an exception cannot reach the caller, so the try/catch
    /// sends any failure to the exception handler instead.
    /// </summary>
    public async void Unauthorized()
    {
        try
        {
            _logger.LogInformation("Received Unauthorized callback from ralveria");
            var isTokenRenewed = await _tokenRenewService.TryRenewToken().ConfigureAwait(false);
            // The logout message is published only when renewal returns false. If TryRenewToken
            // throws, control goes to the catch block and no message is published.
            if (!isTokenRenewed)
            {
                _logger.LogWarning("Failed to renew token, starting log out");
                await _mediator
                    .Publish(new UserUnauthenticatedMessage())
                    .ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Failed to handle ralveria unauthorized callback");
        }
    }
}
