/*
 * Fetches the user's organization groups asynchronously, as an array.
 */
using System.Threading.Tasks;
using EvriLix.Data.Models.Organization;

namespace EvriLix.Core.Contracts
{
    public interface IOrganizationGroupsTrayGrpcService
    {
        Task<OrganizationGroup[]> GetUserOrganizationGroups();
    }
}
