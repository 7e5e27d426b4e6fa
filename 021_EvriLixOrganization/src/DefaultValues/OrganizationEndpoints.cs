/*
 * Relative request paths for the organization API, resolved against the HttpClient's base address.
 * Every path except the users path lacks a leading slash. The users path starts with one, so under
 * standard URI resolution it replaces any path part of the base address.
 */
namespace EvriLix.Organization.DefaultValues
{
    internal static class OrganizationEndpoints
    {
        internal const string ACCEPT_INVITATION = "v1/ecp/invites/accept";
        internal const string DECLINE_INVITATION = "v1/ecp/invites/decline";
        internal const string ORGANIZATION_SETTINGS = "v1/ecp/settings";
        internal const string ORGANIZATION_EMAILS_VALIDATION = "v1/ecp/users/validate";
        internal const string ORGANIZATION_GROUPS = "v1/ecp/users/items/groups";
        internal const string ORGANIZATION_USERS = "/v1/organizations/self/users";
    }
}
