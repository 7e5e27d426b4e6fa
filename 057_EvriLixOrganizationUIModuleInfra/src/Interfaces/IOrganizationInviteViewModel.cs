using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Data.Models.Organization;

namespace EvriLix.OrganizationUI.Interfaces
{
    /// <summary>
    /// The screen that shows the user's pending organization invitations.
    /// </summary>
    public interface IOrganizationInviteViewModel
    {
        Task Show(List<OrganizationInfo> info);
    }
}
