/*
 * Fetches the user's cloud storage quota from the native RalveRia bridge and turns it into a
 * RalveRiaGetQuotaResult. GetUserQuota checks that an authenticated instance exists and runs the
 * blocking native GetUserQuotas call on a thread-pool thread. It then hands the response to
 * MapResponse, which either builds the byte totals or logs, reports and converts the native error
 * code.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.RalveRia.Handlers
{
    internal class GetCloudQuotaHandler : IGetCloudQuotaHandler
    {
        private readonly INLCoreInitializer _ralveRiaInitializer;
        private readonly IMelranexLogger _logger;
        private readonly INLCoreErrorHelper _ralveRiaErrorHelper;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        public GetCloudQuotaHandler(INLCoreInitializer ralveRiaInitializer,
            INLCoreErrorHelper ralveRiaErrorHelper, IMelranexLogger logger, INLCoreErrorReporter ralveRiaErrorReporter)
        {
            _ralveRiaErrorHelper = ralveRiaErrorHelper;
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
            _ralveRiaInitializer = ralveRiaInitializer;
        }

        public async Task<RalveRiaGetQuotaResult> GetUserQuota()
        {
            // Only an authenticated instance is needed here, not the unlocked one the locker
            // handlers require. Without it the call throws rather than returning a failed result.
            if (_ralveRiaInitializer.AuthenticatedInstance is null)
                throw new RalveRiaNotInitializedException();

            _logger.Info("[ralveria] Retrieving user's cloud quota.");

            // The method group binds to the instance read at this moment, so the native call runs
            // on that instance even if the property changes while the task is queued.
            var response = await Task.Run(_ralveRiaInitializer.AuthenticatedInstance.GetUserQuotas);
            return MapResponse(response);
        }

        private RalveRiaGetQuotaResult MapResponse(ralveria_bridge.UserQuotas ralveRiaResponse,
            [CallerMemberName] string methodName = "")
        {
            if (ralveRiaResponse.Error == null)
            {
                var quota = new RalveRiaUserCloudQuota
                {
                    Total = (ulong)ralveRiaResponse.TotalBytes,
                    Used = (ulong)ralveRiaResponse.UsedBytes,
                    Free = (ulong)ralveRiaResponse.FreeBytes,
                    Quota = ralveRiaResponse.TotalBytes,
                    Relative = (double)ralveRiaResponse.UsedBytes / ralveRiaResponse.TotalBytes
                };

                return new RalveRiaGetQuotaResult
                {
                    Quota = quota
                };
            }

            _logger.Warning($"RalveRia error while getting quota, error code {ralveRiaResponse.Error.Code}, message: {ralveRiaResponse.Error.Message}");
            _ralveRiaErrorReporter.ReportError(ralveRiaResponse.Error, methodName);
            return new RalveRiaGetQuotaResult
            {
                Success = false,
                Error = _ralveRiaErrorHelper.GenerateRalveRiaError(ralveRiaResponse.Error.Code)
            };
        }
    }
}
