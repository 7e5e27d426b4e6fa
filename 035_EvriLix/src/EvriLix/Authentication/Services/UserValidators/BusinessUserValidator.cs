/*
 * Approves a user for the business app state unless their subscription is a trial, returning the
 * synchronous result as an already-completed task.
 */
using System.Threading.Tasks;
using EvriLix.Authentication.Contracts;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication.Services.UserValidators;

internal class BusinessUserValidator(ICurrentUserProvider currentUserProvider) : IUserValidator
{
    public AppState AssociatedAppState => AppState.Business;

    public Task<bool> Validate()
    {
        // With no current user, the null-conditional yields null, which differs from the trial
        // type, so validation passes.
        return Task.FromResult(currentUserProvider.User?.Subscription.Type != UserSubscriptionType.SubscriptionTrial);
    }
}
