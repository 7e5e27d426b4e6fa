/*
 * Message carrying an array of OrganizationGroup values, set in the constructor and replaceable
 * afterwards through its setter.
 */
namespace EvriLix.Data.Client.Messages
{
    using Data.Models.Organization;

    public class OrganizationGroupsChangedMessage
    {
        public OrganizationGroup[] OrganizationGroups { get; set; }

        public OrganizationGroupsChangedMessage(OrganizationGroup[] organizationGroups)
        {
            this.OrganizationGroups = organizationGroups;
        }
    }
}
