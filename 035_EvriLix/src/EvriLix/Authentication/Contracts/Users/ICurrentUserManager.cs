/*
 * Contract that holds the current user and lets callers set it, update its subscription, or clear
 * it.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Authentication.Contracts.Users;

internal interface ICurrentUserManager
{
    User? User { get; }

    Task SetCurrentUser(User user);

    Task UpdateSubscription(UserSubscription subscription);
    
    void ClearCurrentUser();
}
