/*
 * Holds the relative backend paths for sharing calls; they are internal, so only this assembly can
 * see them.
 */
namespace EvriLix.Share.DefaultValues
{
    internal static class ShareEndpoints
    {
        internal const string ITEM_SHARE = "v2/users/identities/items/share";
        internal const string USERS_TEMP = "v1/users/temporary";
        internal const string CREATE_TEMP_USER_SHARE = "v2/users/temporary/shares";
        internal const string ACCEPT_SHARE = "v2/users/identities/items/shares/accept";
        internal const string REJECT_SHARE = "v2/users/identities/items/shares/reject";
        internal const string REMOVE_ALL_SHARES = "v2/users/identities/items/share/all";
        internal const string GET_PENDING_ITEMS = "v2/users/identities/items/shares/pending";
        internal const string ITEMS_SHARES = "v2/users/identities/items/shares";
        /// <summary>
        /// GetEmailsValidation also puts this path into the signed message, so changing it changes
        /// the signature.
        /// </summary>
        internal const string EMAIL_VALIDATION = "v1/users/validate-emails";
        internal const string USER_KEYS_BY_EMAIL = "v2/users/identities/trust/keys";
        /// <summary>
        /// It is the only path with a leading slash, so it resolves from the host root and not
        /// after any path in a base address.
        /// </summary>
        internal const string USERS_TEMP_LINKS = "/v1/users/self/temporary-users-links";
    }
}
