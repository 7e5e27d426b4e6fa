/*
 * Holds the signed-in user in memory and refreshes that user's subscription from the backend.
 * SetCurrentUser must run before any subscription update, because UpdateSubscription throws when
 * no user is loaded. ClearCurrentUser returns the manager to that unloaded state.
 */
using System.Threading;
using Microsoft.Extensions.Logging;
using EvriLix.Authentication.Contracts.Users;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication.Services.Users;

internal class CurrentUserManager : EvriLix.Authentication.Contracts.Users.ICurrentUserManager, ICurrentUserProvider {
    private readonly ILogger<CurrentUserManager> _logger;
    private readonly IUserApiService _userApiService;
    private readonly IUserSubscriptionService _userSubscriptionService;
    private readonly IConnectivityChecker _connectivityChecker;

    public CurrentUserManager(
        IUserApiService userApiService,
        IUserSubscriptionService userSubscriptionService,
        IConnectivityChecker connectivityChecker,
        ILogger<CurrentUserManager> logger) {
        _userApiService = userApiService;
        _userSubscriptionService = userSubscriptionService;
        _connectivityChecker = connectivityChecker;
        _logger = logger;
    }

    public User? User { get; private set; }

    public void ClearCurrentUser() {
        User = null;
    }

    public async Task RefreshUserSubscription(bool skipQuota, CancellationToken cancellationToken = default) {
        // Without a connection the refresh is skipped quietly: the current subscription stays
        // unchanged and nothing is thrown.
        if (!_connectivityChecker.HasConnection(cancellationToken)) {
            _logger.LogInformation("Skipping user subscription refresh — no network connection");
            return;
        }

        var subscription = await _userSubscriptionService.GetUserSubscription(skipQuota, cancellationToken);

        // If the user is cleared while the subscription request is awaited, this call throws
        // InvalidOperationException.
        await UpdateSubscription(subscription);
    }

    public Task UpdateSubscription(UserSubscription subscription) {
        if (User is null)
            throw new InvalidOperationException("Attempted to set subscription, but user is not loaded");
        // Builds a copy of User with only Subscription changed and stores that copy as the current
        // user.
        User = User with { Subscription = subscription };
        return Task.CompletedTask;
    }

    public Task SetCurrentUser(User user) {
        _logger.LogInformation("Setting the user. User ID: `{UserId}`, User UUID: `{UserUUID}`", user.Id,
            user.Uuid);
        User = user;
        return Task.CompletedTask;
    }
}
