/*
 * Tears down the signed-in state and asks for an application restart. It runs when Logout is
 * called directly or when MediatR delivers a UserUnauthenticatedMessage. The steps run in order:
 * announce the start, stop every file watcher, clear the key pair, tokens and current user,
 * disconnect the sync root, clear finished jobs, suspend user notifications, and finally request
 * the restart. A one-slot semaphore allows only one logout at a time. An exception stops the
 * remaining steps, including the restart request, and is reported and rethrown.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication;

/// <summary>
/// Resets all Application state and components which create snapshot of user state.
/// </summary>
internal class LogoutChainV4 : ILogoutChain,
                               INotificationHandler<UserUnauthenticatedMessage>
{
    private readonly IFileSystemChangeWatcher[] _fileWatchers;
    private readonly IUserKeyPairManager _userKeyPairManager;
    private readonly ITokenManager _tokenManager;
    private readonly ICurrentUserManager _currentUserManager;
    private readonly IMediator _mediator;
    private readonly IAppRestarter _appRestarter;
    private readonly ISyncRootRegistrar _syncRootRegistrar;
    private readonly IJobClearer _jobClearer;
    private readonly IUserNotificationService _userNotificationService;
    private readonly ILogger<LogoutChainV4> _logger;
    private readonly IExceptionHandler<LogoutChain> _exceptionHandler;
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public LogoutChainV4(IFileSystemChangeWatcher[] fileWatchers,
                         IUserKeyPairManager userKeyPairManager,
                         ITokenManager tokenManager,
                         ICurrentUserManager currentUserManager,
                         IMediator mediator,
                         IAppRestarter appRestarter,
                         ISyncRootRegistrar syncRootRegistrar,
                         IJobClearer jobClearer,
                         IUserNotificationService userNotificationService,
                         ILogger<LogoutChainV4> logger,
                         IExceptionHandler<LogoutChain> exceptionHandler)
    {
        _fileWatchers = fileWatchers;
        _userKeyPairManager = userKeyPairManager;
        _tokenManager = tokenManager;
        _currentUserManager = currentUserManager;
        _mediator = mediator;
        _appRestarter = appRestarter;
        _syncRootRegistrar = syncRootRegistrar;
        _jobClearer = jobClearer;
        _userNotificationService = userNotificationService;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
    }

    public async Task Logout()
    {
        // WaitAsync with a zero timeout does not wait, so a call made while another logout holds
        // the semaphore returns at once, before that logout has finished.
        if (!await _semaphore.WaitAsync(TimeSpan.Zero))
        {
            return;
        }

        try
        {
            _logger.LogInformation("Starting logout chain");
            await _mediator.Publish(new LogoutChainStartedMessage());

            // Watching stops before any user state is cleared, so it is already off while the key
            // pair, tokens and user are removed.
            foreach (var fileWatcher in _fileWatchers)
            {
                fileWatcher.StopWatchingRoot();
            }

            _userKeyPairManager.ClearKeyPair();
            _tokenManager.DeleteTokens();
            _currentUserManager.ClearCurrentUser();

            await _syncRootRegistrar.Disconnect(CancellationToken.None);

            _jobClearer.ClearFinished();
            _userNotificationService.Suspend();

            _logger.LogInformation("Logout chain finished, requesting restart");
            _appRestarter.RequestRestart();
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Logout chain failed");
            throw;
        }
        finally
        {
            // The semaphore is released even on failure, so a later logout call can run the chain
            // again.
            _semaphore.Release();
        }
    }

    /// <summary>
    /// This awaits the same guarded Logout, so a message that arrives while a logout is running is
    /// dropped.
    /// </summary>
    public async Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
    {
        await Logout();
    }
}
