using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.Authentication;

/// <summary>
/// Provides methods to load the user data from the CalvoTra and cache it for faster accesses to user
/// </summary>
public interface ICurrentUserManager
{
    /// <summary>
    /// Current user
    /// </summary>
    User User { get; }
    
    /// <summary>
    /// Loads the user data from CalvoTra
    /// </summary>
    /// <returns>
    /// SuccessOrUnauthorized enum - used to indicate wether user was succesfully loaded or 401 response occured
    /// </returns>
    [MemberNotNull(nameof(User))]
    Task<SuccessOrUnauthorized> LoadUser();
    
    /// <summary>
    /// Clears the current user from memory
    /// </summary>
    void ClearCurrentUser();

    /// <summary>
    /// Updates the user subscription
    /// </summary>
    /// <param name="subscription">New UserSubscription</param>
    void UpdateSubscription(UserSubscription subscription);

    /// <summary>
    /// Fetches the latest user info from the backend and updates the subscription.
    /// Used to pick up subscription changes after an InAppPurchase without re-login.
    /// </summary>
    /// <param name="skipQuota">If true, skip quota/device info for a faster response</param>
    /// <param name="cancellationToken">Cancellation token</param>
    Task RefreshUserSubscription(bool skipQuota, CancellationToken cancellationToken = default);
}
