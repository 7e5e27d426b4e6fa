/*
 * Fetches the current user and their subscription at the same time, combines them into a user and
 * stores it in the current-user manager. Unauthorized failures become an unauthorized result
 * instead of an exception, and after every attempt a debug line records whether a current user is
 * set.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Authentication.Contracts.Handlers;
using EvriLix.Authentication.Contracts.Users;
using EvriLix.Authentication.Models.ReturnTypes;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Core.Extensions.Exceptions;
using static EvriLix.Authentication.Utilities.Extensions.UserExtensions;

namespace EvriLix.Authentication.Services.Handlers;

internal class UserLoader: IUserLoader
{
    private readonly ICurrentUserManager _currentUserManager;
    private readonly IUserSubscriptionService _userSubscriptionService;
    private readonly IUserApiService _userApiService;
    private readonly ILogger<UserLoader> _logger;

    public UserLoader(
        ICurrentUserManager currentUserManager,
        IUserApiService userApiService,
        ILogger<UserLoader> logger,
        IUserSubscriptionService userSubscriptionService
    )
    {
        _currentUserManager = currentUserManager;
        _userApiService = userApiService;
        _logger = logger;
        _userSubscriptionService = userSubscriptionService;
    }

    public async Task<SuccessOrUnauthorized> LoadUser()
    {
        try
        {
            // Both requests start before either is awaited, so they run concurrently.
            var getCurrentUserTask = _userApiService.GetCurrentUserSilent();
            var getSubscriptionTask = _userSubscriptionService.GetCurrentSubscription();

            // Awaiting both together means a failure in either task surfaces here, through
            // HandleInvalidAuthentication, before any result is read.
            await Task.WhenAll(getCurrentUserTask, getSubscriptionTask).HandleInvalidAuthentication();
            
            // Both tasks have finished by now, so these awaits only take their results.
            var userResponse = await getCurrentUserTask;
            var subscription = await getSubscriptionTask;
            
            var user = userResponse.ToUser(subscription);
        
            await _currentUserManager.SetCurrentUser(user);
            
            return SuccessOrUnauthorized.GetSuccess();
        }
        catch (Exception ex) when (ex.IsUnauthorizedException())
        {
            return SuccessOrUnauthorized.GetUnauthorized();
        }
        finally
        {
            // Runs on success and on failure. A user set by an earlier call stays in place, so a
            // non-null user here does not prove that this call succeeded.
            _logger.LogDebug($"After attempting to load the current user. " +
                            $"Is current user null: {_currentUserManager.User == null}.");
        }
    }
}
