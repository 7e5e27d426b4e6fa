/*
 * Reacts to cloud-contents results for a locker. Its only action is on a checksum error: it
 * records the locker as broken with the checksum fix manager, then publishes a
 * BrokenChecksumDetectedMessage on the UI thread. Any other result, including success, does
 * nothing.
 */
using Caliburn.Micro;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.SystemBase.Utils;
using System;
using System.Threading.Tasks;
using static EvriLix.SystemBase.Utils.Scope;
using static EvriLix.SystemBase.Utils.AppUsing;

namespace EvriLix.Services.LockerSyncStatus.Services {
    [AppScope(Local, isTrusted: true, useType: External)]
    public class LockerSyncStatusService : IClientCloudGrpcService {
        private readonly ILockerManager _lockerManager;
        private readonly INLCoreErrorHelper _errorHelper;
        private readonly ILockerChecksumFixManager _lockerChecksumFixManager;
        private readonly IEventAggregator _eventAggregator;

        public LockerSyncStatusService(
            ILockerManager lockerManager,
            INLCoreErrorHelper errorHelper,
            ILockerChecksumFixManager lockerChecksumFixManager,
            IEventAggregator eventAggregator) {
            _eventAggregator = eventAggregator;
            _lockerChecksumFixManager = lockerChecksumFixManager;
            _errorHelper = errorHelper;
            _lockerManager = lockerManager;
        }

        public async Task UpdateLockerSyncStatus(
            Guid lockerId,
            RalveRiaCloudContentsResult info) {
            // A missing Error is turned into code 0 before the check, so a result without an error
            // never throws here.
            if (_errorHelper.IsChecksumError(info.Error?.Code ?? 0)) {
                // The locker is added to the broken list before the message is published.
                _lockerChecksumFixManager.AddBrokenLocker(lockerId);
                await _eventAggregator.PublishOnUIThreadAsync(new BrokenChecksumDetectedMessage() { LockerId = lockerId });
            }
        }
    }
}
