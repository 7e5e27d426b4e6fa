using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface ICurrentUserManager
{
    /// <summary>
    /// Gets the currently signed in user.
    /// </summary>
    /// <value>
    /// The user.
    /// </value>
    User? User { get; }

    /// <summary>
    /// Plain and simple method to keep a person logged in.
    /// Requests the User info and returns the status code.
    /// </summary>
    /// <returns>
    /// A <see cref="SuccessOrUnauthorized" /> result of the operation.
    /// In case of success creates new User object.
    /// </returns>
    [MemberNotNull(nameof(User))]
    Task<SuccessOrUnauthorized> LoadUser();

    /// <summary>
    /// Clears current user and disposes of keys usage inside.
    /// </summary>
    void ClearCurrentUser();

    /// <summary>
    /// Replaces the subscription on the current user.
    /// </summary>
    void UpdateSubscription(UserSubscription subscription);

    /// <summary>
    /// With skipQuota set, the quota is not refreshed.
    /// </summary>
    Task RefreshUserSubscription(bool skipQuota, CancellationToken cancellationToken = default);
}
