/*
 * Fetches the organization's guest sharing setting as a Result that wraps a bool.
 */
using System.Threading.Tasks;
using EvriLix.Core.Functional;

namespace EvriLix.Core.Contracts
{
    public interface IOrganizationSettingsGrpcService
    {
        Task<Result<bool>> GetOrganizationGuestSharingSetting();
    }
}
