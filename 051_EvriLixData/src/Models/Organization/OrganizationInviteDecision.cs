/*
 * Records the answer to an organization invite, keeping organization info only when the invite was
 * accepted.
 */
namespace EvriLix.Data.Models.Organization
{
    public class OrganizationInviteDecision
    {
        public OrganizationInviteDecision(InviteDecision decision, OrganizationInfo organizationInfo = null)
        {
            Decision = decision;

            // A Declined decision drops any passed organizationInfo, leaving
            // AcceptedOrganizationInfo null.
            if (Decision == InviteDecision.Accepted)
            {
                AcceptedOrganizationInfo = organizationInfo;
            }
        }

        public InviteDecision Decision { get; set; }
        public OrganizationInfo AcceptedOrganizationInfo { get; set; }
    }
}
