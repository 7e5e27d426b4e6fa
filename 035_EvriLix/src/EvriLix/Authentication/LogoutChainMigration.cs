/*
 * Ends the signed-in session for migration mode, then switches the app to V3 runtime mode and asks
 * for a restart. Logout can be called directly or is reached through the
 * UserUnauthenticatedMessage handler, and both routes share one semaphore. While a logout is
 * running, any overlapping call returns at once instead of queuing. The steps run in a fixed
 * order: announce the start, stop every file watcher, clear the keypair, tokens and user,
 * disconnect the sync root, suspend notifications, then persist V3 and request the restart. A
 * failure is reported and rethrown, and the lock is released on every path.
 */
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication;

/// <summary>
/// Logout chain for migration. Stops watchers, clears tokens/user/keypair, disconnects the sync root,
/// suspends notifications, then switches the app runtime mode to V3 and requests a restart.
/// </summary>
internal class LogoutChainMigration : ILogoutChain, INotificationHandler<UserUnauthenticatedMessage>
{
    /// <summary>
    /// One permit, taken with a zero wait, so only one logout runs at a time and duplicates are
    /// dropped.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private readonly IFileSystemChangeWatcher[] _fileWatchers;
    private readonly IUserKeyPairManager _userKeyPairManager;
    private readonly ITokenManager _tokenManager;
    private readonly ICurrentUserManager _currentUserManager;
    private readonly IMediator _mediator;
    private readonly IAppRestarter _appRestarter;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly ISyncRootRegistrar _syncRootRegistrar;
    private readonly IUserNotificationService _userNotificationService;
    private readonly IExceptionHandler<LogoutChainMigration> _exceptionHandler;

    public LogoutChainMigration(
        IFileSystemChangeWatcher[] fileWatchers,
        IUserKeyPairManager userKeyPairManager,
        ITokenManager tokenManager,
        ICurrentUserManager currentUserManager,
        IMediator mediator,
        IAppRestarter appRestarter,
        IAppSettingsRepository appSettingsRepository,
        ISyncRootRegistrar syncRootRegistrar,
        IUserNotificationService userNotificationService,
        IExceptionHandler<LogoutChainMigration> exceptionHandler)
    {
        _fileWatchers = fileWatchers;
        _userKeyPairManager = userKeyPairManager;
        _tokenManager = tokenManager;
        _currentUserManager = currentUserManager;
        _mediator = mediator;
        _appRestarter = appRestarter;
        _appSettingsRepository = appSettingsRepository;
        _syncRootRegistrar = syncRootRegistrar;
        _userNotificationService = userNotificationService;
        _exceptionHandler = exceptionHandler;
    }

    public async Task Logout()
    {
        // With TimeSpan.Zero the wait returns false at once when the permit is held. The caller
        // then gets a completed task even though this call did no work.
        if (!await _semaphore.WaitAsync(TimeSpan.Zero))
        {
            return;
        }

        try
        {
            await _mediator.Publish(new LogoutChainStartedMessage());

            foreach (var watcher in _fileWatchers)
            {
                watcher.StopWatchingRoot();
            }

            _userKeyPairManager.ClearKeyPair();
            _tokenManager.DeleteTokens();
            _currentUserManager.ClearCurrentUser();

            // CancellationToken.None lets the disconnect run to completion once logout has begun.
            await _syncRootRegistrar.Disconnect(CancellationToken.None);

            _userNotificationService.Suspend();

            // The mode is persisted before the restart request so the restarted app starts in V3.
            await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.V3);

            _appRestarter.RequestRestart();
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Migration logout chain failed");
            // After reporting, the exception is rethrown to the caller or handler. Steps after the
            // failing one, possibly including the restart request, do not run.
            throw;
        }
        finally
        {
            // Releasing in finally lets a later logout run even after this one threw.
            _semaphore.Release();
        }
    }

    /// <summary>
    /// The cancellation token is not passed on, so a logout started by this message cannot be
    /// cancelled.
    /// </summary>
    public async Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
    {
        await Logout();
    }
}
