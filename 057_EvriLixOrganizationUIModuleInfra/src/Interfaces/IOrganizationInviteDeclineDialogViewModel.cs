using EvriLix.Data.Models.Organization;

namespace EvriLix.OrganizationUI.Interfaces
{
    /// <summary>
    /// The dialog that confirms declining the given organization invitations.
    /// </summary>
    public interface IOrganizationInviteDeclineDialogViewModel
    {
        void Show(OrganizationInfo[] organizationsInfo);
    }
}
