/*
 * Relative paths for the API's endpoints, some under v1 and others under v2; entries holding {0}
 * or {1} are templates to be filled with string.Format before use.
 */
namespace EvriLix.Api.DefaultValues
{
    internal static class ApiEndpoints
    {
        internal static string OAuthLogin = "v1/users/oauth/login";
        internal static string OAuthToken = "v1/users/oauth/token";
        internal static string TokenRenew = "v1/users/tokens/renew";
        internal static string CurrentUser = "v2/users/current";
        internal static string NotificationCenterCreateToken = "v1/notifications/tokens";
        internal static string UserServices = "v1/users/services";
        internal static string UserInvitation = "v1/users/invite";
        internal static string UserActions = "v1/users/actions";
        internal static string DeleteUserToken = "v1/users/oauth/logout";
        internal static string UserKeychains = "v1/users/keychains";
        /// <summary>
        /// {0} is filled with a single path segment naming one keychain.
        /// </summary>
        internal static string UpdateUserKeychain = "v1/users/keychains/{0}";
        internal static string UserKeychainByEmail = "v1/keys";
        internal static string UserContainers = "v1/users/containers";
        internal static string UserContainersShare = "v1/users/containers/share";
        internal static string UserContainersCount = "v1/users/containers/count";
        /// <summary>
        /// {0} is the offset and {1} the limit of the requested page of containers, for example 0
        /// and 50 for the first fifty.
        /// </summary>
        internal static string GetUserContainers = "v1/users/containers?offset={0}&limit={1}";
        internal static string UserContainersWithShares = "v1/containers";
        internal static string IpsSights = "v1/helpers/ips/insights";
        /// <summary>
        /// The first argument is prepended with no separator, so any prefix it supplies must end
        /// right where v1 begins; {1} is the storage key.
        /// </summary>
        internal static string StorageValues = "{0}v1/storage/kv/{1}";
        /// <summary>
        /// In this interpolated string the doubled braces leave a literal {0} in the result, later
        /// filled with the email value of the query parameter.
        /// </summary>
        internal static string UserKeysByEmail = $"v2/users/identities/trust/keys?emails[]={{0}}";
        internal static string UserIdentity = "v2/users/identities";
        internal static string UserItems = "v2/users/identities/items";
        internal static string MultiFactorAuthenticationStatus = "v1/users/mfa/status";
        internal static string TrustedPassToken = "v1/users/mfa/trusted-pass";
    }
}
