/*
 * Lets the tray client act on shares that already exist: accept, decline or leave a shared locker,
 * remove a user or group from a locker's shares, and invalidate share-link URLs. Each method
 * forwards its arguments to exactly one service and returns that service's task unchanged. This
 * class does no validation and keeps no state of its own.
 */
using System;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts.Share;
using EvriLix.Core.Functional;
using EvriLix.Share.Contracts;

namespace EvriLix.Share.Services.Grpc
{
    public class ShareProcessTrayGrpcService : IGrpcService<IShareProcessTrayGrpcService>, IGrpcServiceBuilder, IShareProcessTrayGrpcService
    {
        private readonly ILockerShareProcessService _lockerShareProcessService;
        private readonly IShareFileViaLinkService _shareFileViaLinkService;
        private readonly IShareLockerViaLinkService _shareLockerViaLinkService;

        public ShareProcessTrayGrpcService(ILockerShareProcessService lockerShareProcessService,
            IShareFileViaLinkService shareFileViaLinkService,
            IShareLockerViaLinkService shareLockerViaLinkService)
        {
            _lockerShareProcessService = lockerShareProcessService;
            _shareFileViaLinkService = shareFileViaLinkService;
            _shareLockerViaLinkService = shareLockerViaLinkService;
        }

        public Task<Result> AcceptShare(Guid lockerId)
        {
            return _lockerShareProcessService.AcceptShare(lockerId);
        }

        /// <summary>
        /// The tray-facing name is Decline, while the underlying service operation is RejectShare.
        /// </summary>
        public Task<Result> DeclineShare(Guid lockerId)
        {
            return _lockerShareProcessService.RejectShare(lockerId);
        }

        public Task<Result> LeaveLocker(Guid lockerId)
        {
            return _lockerShareProcessService.LeaveLocker(lockerId);
        }

        /// <summary>
        /// A user share is removed by email and a group share by group id, both scoped to the given
        /// locker.
        /// </summary>
        public Task<Result> RemoveUserShare(Guid lockerId, string email)
        {
            return _lockerShareProcessService.RemoveUserShare(lockerId, email);
        }

        public Task<Result> RemoveGroupShare(Guid lockerId, Guid groupId)
        {
            return _lockerShareProcessService.RemoveGroupShare(lockerId, groupId);
        }

        /// <summary>
        /// Invalidation is keyed by the temporary user id behind the link, not by locker id. Locker
        /// links go to the locker link service, and file links below go to the file link service.
        /// </summary>
        public Task<Result> InvalidateLockerShareUrl(Guid temporaryUserId)
        {
            return _shareLockerViaLinkService.InvalidateLockerShareUrl(temporaryUserId);
        }

        public Task<Result> InvalidateFileShareUrl(Guid temporaryUserId)
        {
            return _shareFileViaLinkService.InvalidateFileShareUrl(temporaryUserId);
        }
    }
}
