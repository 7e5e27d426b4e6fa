/*
 * Contract for reading the current user's quota asynchronously as a RalveRiaGetQuotaResult.
 */
using System.Threading.Tasks;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Contracts
{
    public interface INLCoreQuotaService
    {
        Task<RalveRiaGetQuotaResult> GetUserQuota();
    }
}
