/*
 * Tears down the signed-in session. It stops file watching, clears the key pair, tokens and
 * current user, disconnects the sync root, cleans up file tree versions and finished jobs,
 * suspends notifications and asks for an app restart. It runs when called directly or when a
 * UserUnauthenticatedMessage is published. Both routes share one semaphore, so only one logout
 * runs at a time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication;

#nullable enable
class LogoutChain : ILogoutChain, INotificationHandler <UserUnauthenticatedMessage>
{
    private readonly IFileSystemChangeWatcher[] _fileWatchers;
    private readonly IUserKeyPairManager _userKeyPairManager;
    private readonly ITokenManager _tokenManager;
    private readonly ICurrentUserManager _currentUserManager;
    private readonly IMediator _mediator;
    private readonly IAppRestarter _appRestarter;
    private readonly ISyncRootRegistrar _syncRootRegistrar;
    private readonly IFileTreeVersionManager _fileTreeVersionManager;
    private readonly IJobClearer _jobClearer;
    private readonly IUserNotificationService _userNotificationService;
    private readonly IExceptionHandler<LogoutChain> _exceptionHandler;
    /// <summary>
    /// Single slot; Logout takes it without waiting and releases it in finally.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new (1, 1);

    public LogoutChain
    (
        IFileSystemChangeWatcher[] fileWatchers,
        IUserKeyPairManager userKeyPairManager,
        ITokenManager tokenManager,
        ICurrentUserManager currentUserManager,
        IMediator mediator,
        IAppRestarter appRestarter,
        ISyncRootRegistrar syncRootRegistrar,
        IFileTreeVersionManager fileTreeVersionManager,
        IJobClearer jobClearer,
        IUserNotificationService userNotificationService,
        IExceptionHandler<LogoutChain> exceptionHandler
    )
    {
        _fileWatchers = fileWatchers;
        _userKeyPairManager = userKeyPairManager;
        _tokenManager = tokenManager;
        _currentUserManager = currentUserManager;
        _mediator = mediator;
        _appRestarter = appRestarter;
        _syncRootRegistrar = syncRootRegistrar;
        _fileTreeVersionManager = fileTreeVersionManager;
        _jobClearer = jobClearer;
        _userNotificationService = userNotificationService;
        _exceptionHandler = exceptionHandler;
    }

    public async Task Logout()
    {
        // With a zero timeout, a call made while a logout is already running returns at once and
        // does nothing. This includes a call made from inside the running logout.
        if (!await _semaphore.WaitAsync (TimeSpan.Zero))
        {
            return;
        }

        try
        {
            // Published before any teardown, while the user, keys and tokens are still set.
            await _mediator.Publish (new LogoutChainStartedMessage ());

            foreach (IFileSystemChangeWatcher fileWatcher in _fileWatchers)
            {
                fileWatcher.StopWatchingRoot();
            }

            _userKeyPairManager.ClearKeyPair();
            _tokenManager.DeleteTokens();
            _currentUserManager.ClearCurrentUser();
            await _syncRootRegistrar.Disconnect (CancellationToken.None);
            _fileTreeVersionManager.Cleanup();
            _jobClearer.ClearFinished();
            _userNotificationService.Suspend();
            // The restart is requested last, only after every earlier step succeeded; an exception
            // skips the remaining steps.
            _appRestarter.RequestRestart();
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Logout chain failed");
            throw;
        }
        finally
        {
            // Released even on failure, so a later logout can run again.
            _semaphore.Release();
        }
    }

    public async Task Handle (UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
    {
        // The cancellation token is not used.
        await Logout();
    }
}
#nullable disable
