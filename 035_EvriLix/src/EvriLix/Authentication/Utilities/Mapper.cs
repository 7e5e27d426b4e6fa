/*
 * Static conversions from authentication response models to the app's User and UserKeyPair types,
 * copying fields one to one.
 */
using EvriLix.Authentication.Models.Get;
using EvriLix.Authentication.Models.Identity;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication.Utilities;

internal static class Mapper
{
    public static User ToUser(CurrentUserResponse response, UserSubscription subscription)
    {
        return new User
        {
            Subscription = subscription,
            CloudUri = response.CloudUri,
            CreatedAt = response.CreatedAt,
            Email = response.Email,
            Id = response.Id,
            Salt = response.Salt,
            UpdatedAt = response.UpdatedAt,
            Uuid = response.Uuid,
        };
    }

    /// <summary>
    /// Every argument comes from the identity key except the seventh, which is stamped with the
    /// current local time. Two mappings of the same key therefore differ there.
    /// </summary>
    public static UserKeyPair ToUserKeyPair(IdentityKey identityKey)
    {
        return new UserKeyPair(
            identityKey.Id,
            identityKey.PublicKey,
            identityKey.EncryptedPrivateKey,
            identityKey.EncryptedRecoveryKey,
            identityKey.Salt,
            identityKey.DekInfo,
            DateTimeOffset.Now,
            identityKey.Version
        );
    }
}
