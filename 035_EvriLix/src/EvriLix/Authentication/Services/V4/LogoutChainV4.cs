/*
 * Tears down the signed-in session and asks the app to restart, either when called directly or
 * when a UserUnauthenticatedMessage is published. A single-slot semaphore lets only one logout run
 * at a time; overlapping calls return at once instead of running the chain twice. The steps run in
 * a fixed sequence. If one fails part-way, the later steps are skipped, and the error is reported
 * and rethrown.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Authentication.Contracts.Token;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages.Authentication;

namespace EvriLix.Authentication.Services.V4;

internal class LogoutChainV4(
        IFileSystemChangeWatcher[] fileWatchers,
        IUserKeyPairManager userKeyPairManager,
        ITokenManager tokenManager,
        ICurrentUserManager currentUserManager,
        IMediator mediator,
        IAppRestarter appRestarter,
        ISyncRootRegistrar syncRootRegistrar,
        IJobClearer jobClearer,
        ILogger<LogoutChainV4> logger,
        IExceptionHandler<Chains.LogoutChain> exceptionHandler)
    : ILogoutChain, INotificationHandler<UserUnauthenticatedMessage>
{
    /// <summary>
    /// Initial and maximum count of one. Because it is acquired with a zero timeout, it acts as a
    /// non-blocking try-lock rather than a queue.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public async Task Logout()
    {
        // We shouldn't wait for executed logout or queue all other calls to logout
        if (!await _semaphore.WaitAsync(TimeSpan.Zero))
        {
            return;
        }

        try
        {
            logger.LogInformation("Starting logout chain");

            // Listeners hear about the logout before any state is cleared.
            await mediator.Publish(new LogoutChainStartedMessage());

            foreach (var fileWatcher in fileWatchers)
            {
                fileWatcher.StopWatchingRoot();
            }

            userKeyPairManager.ClearKeyPair();

            tokenManager.DeleteTokens();

            currentUserManager.ClearCurrentUser();

            await syncRootRegistrar.Disconnect(CancellationToken.None);

            jobClearer.ClearFinished();

            logger.LogInformation("Logout chain finished, requesting restart");
            appRestarter.RequestRestart();
        }
        catch (Exception e)
        {
            exceptionHandler.HandleAsError(e, "Logout chain failed");
            throw;
        }
        finally
        {
            // Released on both success and failure, so a later call can run the whole chain again;
            // a completed logout is not remembered.
            _semaphore.Release();
        }
    }

    /// <summary>
    /// The cancellation token is not passed on. A notification that arrives while a logout is
    /// running returns immediately.
    /// </summary>
    public async Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
    {
        await Logout();
    }
}
