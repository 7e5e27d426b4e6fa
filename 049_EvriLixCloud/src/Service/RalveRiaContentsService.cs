/*
 * Serves INLCoreContentsService by forwarding each call straight to the injected
 * ILockerContentsHandler. Both methods return the handler's task without awaiting it, so results
 * and exceptions come from the handler unchanged. The only difference between the two methods is
 * whether the with-icons or without-icons handler method is called.
 */
using System.Threading.Tasks;
using EvriLix.Cloud.Contracts;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Service
{
    public class RalveRiaContentsService : INLCoreContentsService
    {
        private readonly ILockerContentsHandler _lockerContentsHandler;

        public RalveRiaContentsService(ILockerContentsHandler lockerContentsHandler)
        {
            _lockerContentsHandler = lockerContentsHandler;
        }

        public Task<RalveRiaCloudContentsResult> GetLockerContent(Locker locker)
        {
            return _lockerContentsHandler.GetLockerContent(locker);
        }
        
        public Task<RalveRiaCloudContentsResult> GetLockerContentWithoutIcons(Locker locker)
        {
            return _lockerContentsHandler.GetLockerContentWithoutIcons(locker);
        }
    }
}
