/*
 * Supplies the user's cloud quota by passing the call to the injected quota handler and returning
 * its task unchanged; it adds no caching, retries or error handling.
 */
using System.Threading.Tasks;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Service
{
    public class RalveRiaQuotaService: INLCoreQuotaService
    {
        private readonly IGetCloudQuotaHandler _getQuotaHandler;

        public RalveRiaQuotaService(IGetCloudQuotaHandler getQuotaHandler)
        {
            _getQuotaHandler = getQuotaHandler;
        }

        public Task<RalveRiaGetQuotaResult> GetUserQuota()
        {
            return _getQuotaHandler.GetUserQuota();
        }
    }
}
