using EvriLix.Shared.Data;
using System;

namespace EvriLix.Authentication;

/// <summary>
/// Converts server response objects to application data objects.
/// </summary>
internal static class Mapper
{
    /// <summary>
    /// Creates a User object combining Response and UserSubscription class in User class.
    /// </summary>
    /// <param name="response">Server response with most user data.</param>
    /// <param name="subscription">Additional subscription data, which can be extracted from response class.</param>
    /// <returns>User class.</returns>
    public static User ToUser(CurrentUserResponse response, UserSubscription subscription)
    {
        // Only the fields listed here are copied; a field added to the response is not carried
        // over until it is added here.
        return new User
        {
            Subscription = subscription,
            CloudUri = response.CloudUri,
            CreatedAt = response.CreatedAt,
            Email = response.Email,
            Id = response.Id,
            Salt = response.Salt,
            UpdatedAt = response.UpdatedAt,
            Uuid = response.Uuid
        };
    }

    /// <summary>
    /// Creates an EvriLix KeyPair object from the identity key.
    /// </summary>
    /// <param name="identityKey">Identity key pair.</param>
    /// <returns>EvriLix KeyPair class.</returns>
    public static UserKeyPair ToUserKeyPair(IdentityKey identityKey)
    {
        // The key pair is stamped with the local time of mapping, not a server time, so two maps
        // of the same identity differ in this value.
        return new UserKeyPair(identityKey.Id,
                               identityKey.PublicKey,
                               identityKey.EncryptedPrivateKey,
                               identityKey.EncryptedRecoveryKey,
                               identityKey.Salt,
                               identityKey.DekInfo,
                               DateTimeOffset.Now,
                               identityKey.Version);
    }
}
