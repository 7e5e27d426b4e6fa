/*
 * Declares one async call that returns the user's organization users as an array.
 */
using System.Threading.Tasks;

using EvriLix.Data.Models.Organization;

namespace EvriLix.Core.Contracts
{
    public interface IOrganizationUsersGrpcService
    {
        Task<OrganizationUser[]> GetUserOrganizationUsers();
    }
}
