/*
 * Tears down the signed-in session when Logout is called directly or when a
 * UserUnauthenticatedMessage is published through MediatR. After publishing
 * LogoutChainStartedMessage, it stops every file watcher and clears the key pair, tokens and
 * current user. It then disconnects the sync root, cleans up the file tree version manager, clears
 * finished jobs and requests an app restart. Errors are reported and rethrown.
 */
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.Authentication.Contracts.Token;

namespace EvriLix.Authentication.Services.Chains;

internal class LogoutChain : ILogoutChain, INotificationHandler<UserUnauthenticatedMessage>
{
    /// <summary>
    /// Every watcher in this array is stopped on logout; an empty array skips that step.
    /// </summary>
    private readonly IFileSystemChangeWatcher[] _fileWatchers;
    private readonly IUserKeyPairManager _userKeyPairManager;
    private readonly ITokenManager _tokenManager;
    private readonly ICurrentUserManager _currentUserManager;
    private readonly IMediator _mediator;
    private readonly IAppRestarter _appRestarter;
    private readonly ISyncRootRegistrar _syncRootRegistrar;
    private readonly IFileTreeVersionManager _fileTreeVersionManager;
    private readonly IJobClearer _jobClearer;
    private readonly IExceptionHandler<LogoutChain> _exceptionHandler;

    // Ensure that the logout process is not executed multiple times simultaneously.
    // This semaphore is used to prevent concurrent logout attempts, which could lead to inconsistent state
    // or duplicate cleanup operations.
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public LogoutChain(
        IFileSystemChangeWatcher[] fileWatchers,
        IUserKeyPairManager userKeyPairManager,
        ITokenManager tokenManager,
        ICurrentUserManager currentUserManager,
        IMediator mediator,
        IAppRestarter appRestarter,
        ISyncRootRegistrar syncRootRegistrar,
        IFileTreeVersionManager fileTreeVersionManager,
        IJobClearer jobClearer,
        IExceptionHandler<LogoutChain> exceptionHandler)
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
        _exceptionHandler = exceptionHandler;
    }

    public async Task Logout()
    {
        // Prevent multiple simultaneous logout attempts by using a semaphore.
        // If the semaphore is already held, exit early to avoid inconsistent state or duplicate cleanup.
        if (!await _semaphore.WaitAsync(TimeSpan.Zero))
        {
            // A second call returns a completed task at once, even though the first logout may
            // still be running.
            return;
        }

        try
        {
            // Published before any cleanup, so handlers run while watchers, keys and tokens still
            // exist.
            await _mediator.Publish(new LogoutChainStartedMessage());

            foreach (var watcher in _fileWatchers)
            {
                watcher.StopWatchingRoot();
            }

            // If any cleanup step throws, the later steps and the restart request are skipped.
            _userKeyPairManager.ClearKeyPair();
            _tokenManager.DeleteTokens();
            _currentUserManager.ClearCurrentUser();
            await _syncRootRegistrar.Disconnect();
            _fileTreeVersionManager.Cleanup();
            _jobClearer.ClearFinished();

            _appRestarter.RequestRestart();
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Logout chain failed");
            throw;
        }
        finally
        {
            // Released on success and on failure. Without it, every later logout would return at
            // once at the zero-timeout wait.
            _semaphore.Release();
        }
    }

    /// <summary>
    /// The notification's contents are not used. A logout failure propagates back to whoever
    /// published the message.
    /// </summary>
    public async Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
    {
        await Logout();
    }
}
