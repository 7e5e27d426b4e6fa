/*
 * Serves INLCoreCreateLockerService by forwarding to the injected ICreateLockerHandler, which
 * creates a local locker from a path or a cloud locker from a name. Each method returns the
 * handler's task directly, so input checks, errors and results all belong to the handler.
 */
using System.Threading.Tasks;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Service
{
    public class RalveRiaCreateLockerService : INLCoreCreateLockerService
    {
        private readonly ICreateLockerHandler _createLockerHandler;

        public RalveRiaCreateLockerService(ICreateLockerHandler createLockerHandler)
        {
            _createLockerHandler = createLockerHandler;
        }

        public Task<RalveRiaCreateLockerResult> CreateLocalLocker(string lockerPath)
        {
            return _createLockerHandler.CreateLocalLocker(lockerPath);
        }

        public Task<RalveRiaCreateLockerResult> CreateCloudLocker(string lockerName)
        {
            return _createLockerHandler.CreateCloudLocker(lockerName);
        }
    }
}
