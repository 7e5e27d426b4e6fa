/*
 * Contract for reading the user's quota; its signature matches INLCoreQuotaService.GetUserQuota.
 */
using System.Threading.Tasks;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract
{
    public interface IGetCloudQuotaHandler
    {
        Task<RalveRiaGetQuotaResult> GetUserQuota();
    }
}
