/*
 * Exposes share-creation actions to a tray client over gRPC: sharing a locker with recipients, and
 * fetching or generating share links for lockers and files. ShareItem first resolves the locker
 * through the locker manager and rejects bad input before it calls the share service. The link
 * methods pass their ids straight on. Locker-link calls turn a null link into a failed Result,
 * while file-link calls return the file link service's Result as it is. All dependencies are set
 * once in the constructor, and no other state is kept.
 */
using System;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts.Share;
using EvriLix.Core.Functional;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;
using EvriLix.Share.Contracts;

namespace EvriLix.Share.Services.Grpc
{
    public class ShareCreateTrayGrpcService : IGrpcService<IShareCreateTrayGrpcService>, IGrpcServiceBuilder, IShareCreateTrayGrpcService
    {
        private readonly ILockerShareCreateService _lockerShareCreateService;
        private readonly IShareFileViaLinkService _shareViaLinkService;
        private readonly IShareLockerViaLinkService _shareLockerViaLinkService;
        private readonly ILockerManager _lockerManager;

        public ShareCreateTrayGrpcService(ILockerShareCreateService lockerShareCreateService,
            ILockerManager lockerManager,
            IShareFileViaLinkService shareViaLinkService,
            IShareLockerViaLinkService shareLockerViaLinkService)
        {
            _lockerShareCreateService = lockerShareCreateService;
            _lockerManager = lockerManager;
            _shareViaLinkService = shareViaLinkService;
            _shareLockerViaLinkService = shareLockerViaLinkService;
        }

        /// <summary>
        /// The locker lookup runs before the recipient check, so an unknown locker with an empty
        /// recipient list fails with LockerNotFound, not EmailInvalid. Recipient contents are not
        /// checked here and go to the share service unchanged.
        /// </summary>
        public async Task<Result<SharableItemData[]>> ShareItem(Guid lockerId, string[] recipients, AclEnum permissions)
        {
            var locker = _lockerManager.FindLocker(lockerId);
            if (locker == null)
            {
                return Result.Fail<SharableItemData[]>(Strings.LockerNotFound);
            }

            if (recipients.Length == 0)
            {
                return Result.Fail<SharableItemData[]>(Strings.EmailInvalid);
            }

            return await _lockerShareCreateService.Share(locker, recipients, permissions);
        }

        public async Task<Result<ShareLockerViaLinkData>> TryFetchLockerGeneratedLink(Guid lockerId)
        {
            // Only reads an existing link; ShareLockerViaLink below is the call that produces one.
            var linkData = await _shareLockerViaLinkService.TryFetchGeneratedLink(lockerId);
            // A null link becomes a failed Result, so the caller handles one Result shape for both
            // outcomes.
            return linkData != null ? Result.Ok(linkData) : Result.Fail<ShareLockerViaLinkData>("");
        }

        public async Task<Result<ShareLockerViaLinkData>> ShareLockerViaLink(Guid lockerId)
        {
            var linkData = await _shareLockerViaLinkService.ShareLockerViaLink(lockerId);
            return linkData != null ? Result.Ok(linkData) : Result.Fail<ShareLockerViaLinkData>("");
        }

        public Task<Result<ShareFileViaLinkData>> TryFetchFileGeneratedLink(Guid lockerId, Guid fileId)
        {
            // The service task is returned without awaiting, so its Result and any exception reach
            // the caller unchanged.
            return _shareViaLinkService.TryFetchGeneratedLink(lockerId, fileId);
        }

        public Task<Result<ShareFileViaLinkData>> ShareFileViaLink(Guid lockerId, Guid fileId)
        {
            return _shareViaLinkService.ShareFileViaLink(lockerId, fileId);
        }
    }
}
