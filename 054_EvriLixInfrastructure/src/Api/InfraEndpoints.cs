/*
 * Relative API paths. UPDATE_USER_KEYCHAIN needs string.Format with one argument to fill {0}.
 */
namespace EvriLix.Infrastructure.Api
{
    internal static class InfraEndpoints
    {
        internal static readonly string USER_IDENTITY = "v2/users/identities";

        internal static readonly string UPDATE_USER_KEYCHAIN = "v1/users/keychains/{0}";

        internal static readonly string USER_KEYCHAINS = "v1/users/keychains";
    }
}
