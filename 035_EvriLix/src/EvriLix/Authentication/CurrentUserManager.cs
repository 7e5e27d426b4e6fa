/*
 * Holds the signed-in user in memory and fills it from two backend requests. LoadUser fetches the
 * user details and the subscription at the same time, builds the User from both, and then applies
 * the subscription again. A failure that IsUnauthorizedException accepts becomes an Unauthorized
 * result, and any other exception propagates to the caller. Subscription changes replace User with
 * a modified copy, so UpdateSubscription and RefreshUserSubscription need a prior SetCurrentUser
 * or LoadUser.
 */
using Microsoft.Extensions.Logging;
using OneOf.Types;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication;

internal class CurrentUserManager(
        IUserApiService userApiService,
        IUserSubscriptionService userSubscriptionService,
        IConnectivityChecker connectivityChecker,
        ILogger<CurrentUserManager> logger)
    : ICurrentUserManager, ICurrentUserProvider, EvriLix.Shared.Contracts.Users.ICurrentUserProvider
{
    public User? User { get; private set; }

    public async Task<SuccessOrUnauthorized> LoadUser()
    {
        try
        {
            var userTask = userApiService.GetUserSilent();
            var planTask = userSubscriptionService.GetUserSubscription(false);
            // Both requests run in parallel, and WhenAll throws if either fails, so User is only
            // set when both succeed; the awaits below just read the finished results.
            await Task.WhenAll(userTask, planTask);

            var currentUserResponse = await userTask;
            var plan = await planTask;
            SetCurrentUser(Mapper.ToUser(currentUserResponse, plan));
            // Must follow SetCurrentUser, because UpdateSubscription throws while User is null.
            UpdateSubscription(plan);
            return new Success();
        }
        catch (Exception ex) when (ex.IsUnauthorizedException())
        {
            return new Unauthorized();
        }
    }

    public void ClearCurrentUser()
    {
        User = null;
    }

    public async Task RefreshUserSubscription(bool skipQuota, CancellationToken cancellationToken = default)
    {
        // Offline, the refresh is skipped without error and User keeps its previous subscription.
        if (!connectivityChecker.HasConnection(cancellationToken))
        {
            logger.LogInformation("Skipping user subscription refresh — no network connection");
            return;
        }

        // User must already be loaded: otherwise the request is still made and then
        // UpdateSubscription throws.
        var subscription = await userSubscriptionService.GetUserSubscription(skipQuota, cancellationToken);
        UpdateSubscription(subscription);
    }

    public void UpdateSubscription(UserSubscription subscription)
    {
        if (User == null)
        {
            throw new InvalidOperationException("Attempted to set subscription, but user is not loaded");
        }

        // Builds a new copy rather than mutating, so code holding the earlier User instance keeps
        // seeing the old subscription.
        User = User with { Subscription = subscription };
    }

    public void SetCurrentUser(User user)
    {
        logger.LogInformation("Setting the user. User ID: `{UserId}`, User UUID: `{UserUUID}`", user.Id, user.Uuid);
        User = user;
    }
}
