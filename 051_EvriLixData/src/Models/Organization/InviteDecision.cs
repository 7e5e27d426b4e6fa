/*
 * The two possible answers to an organization invite.
 */
namespace EvriLix.Data.Models.Organization
{
    public enum InviteDecision
    {
        Accepted = 0,
        Declined = 1
    }
}
