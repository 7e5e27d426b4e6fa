/*
 * Asynchronously fetches one OrganizationInfo, taking no arguments.
 */
using System.Threading.Tasks;
using EvriLix.Data.Models.Organization;

namespace EvriLix.Core.Contracts {
    public interface IOrganizationInfoGrpcService {
        Task<OrganizationInfo> GetOrganizationInfo();
    }
}
