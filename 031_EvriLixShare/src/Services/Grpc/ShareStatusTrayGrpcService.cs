/*
 * Answers the tray client's read-side sharing queries: a locker's current share list, the key type
 * of an item, email validation results and locker link data. It also reads and sets the
 * share-via-link terms agreement. Only GetShareList checks the locker locally, because it needs
 * the locker object to derive a container name; every other method forwards straight to its
 * service. Dependencies are assigned once in the constructor, and no other state is shared between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts.Share;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Share.Contracts;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;

namespace EvriLix.Share.Services.Grpc
{
    public class ShareStatusTrayGrpcService : IGrpcService<IShareStatusTrayGrpcService>, IGrpcServiceBuilder, IShareStatusTrayGrpcService
    {
        private readonly ILockerShareStatusService _lockerShareStatusService;
        private readonly IShareTermsAndConditionsService _shareTermsAndConditionsService;
        private readonly IShareLockerViaLinkService _shareLockerViaLinkService;
        private readonly ILockerManager _lockerManager;

        public ShareStatusTrayGrpcService(ILockerShareStatusService lockerShareStatusService,
            ILockerManager lockerManager,
            IShareLockerViaLinkService shareLockerViaLinkService,
            IShareTermsAndConditionsService shareTermsAndConditionsService)
        {
            _lockerShareStatusService = lockerShareStatusService;
            _lockerManager = lockerManager;
            _shareLockerViaLinkService = shareLockerViaLinkService;
            _shareTermsAndConditionsService = shareTermsAndConditionsService;
        }

        public Task<Result<SharableItemData[]>> GetShareList(Guid lockerId)
        {
            // An unknown locker is answered with an already-completed failed task, and the status
            // service is never called.
            var locker = _lockerManager.FindLocker(lockerId);
            if (locker == null)
            {
                return Task.FromResult(Result.Fail<SharableItemData[]>(Strings.LockerNotFound));
            }

            // The service receives both the id and a container name taken from the found locker.
            return _lockerShareStatusService.GetSharesList(lockerId, locker.ContainerNameUnextended());
        }

        public Task<ShareType> GetActiveItemKeyType(Guid itemId)
        {
            return _lockerShareStatusService.GetActiveItemKeyType(itemId);
        }

        public Task<Result<Dictionary<string, List<ShareValidation>>>> GetEmailsValidation(string[] emails)
        {
            // The result maps each email to its list of validations, as the status service builds
            // it.
            return _lockerShareStatusService.GetEmailsValidation(emails);
        }

        public Task<ShareLockerViaLinkData> GetShareLockerViaLinkData(Guid lockerId)
        {
            // The link service call is synchronous, so its value is wrapped in a completed task.
            // It is not wrapped in a Result, so whatever the service returns reaches the caller
            // unchanged.
            return Task.FromResult(_shareLockerViaLinkService.GetShareLockerViaLinkData(lockerId));
        }

        public Task<Result<bool>> GetShareViaLinkTermsAgreementStatus()
        {
            return _shareTermsAndConditionsService.GetShareViaLinkTermsAgreementStatus();
        }

        /// <summary>
        /// Takes no argument, so the service decides what agreement state is recorded.
        /// </summary>
        public Task<Result> SetShareViaLinkTermsAgreementStatus()
        {
            return _shareTermsAndConditionsService.SetShareViaLinkTermsAgreementStatus();
        }
    }
}
