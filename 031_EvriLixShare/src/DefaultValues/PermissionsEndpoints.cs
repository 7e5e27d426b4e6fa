/*
 * Holds the item permissions path; its {0} placeholder must be filled in by string formatting
 * before use.
 */
namespace EvriLix.Share.DefaultValues;

public static class PermissionsEndpoints
{
    internal const string ITEM_PERMISSIONS = "v1/users/self/identities/{0}/permissions";
}
