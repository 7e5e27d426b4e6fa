/*
 * Tracks lockers whose checksum is broken and lockers whose checksum fix is in progress, and
 * announces fix progress to the UI. AddBrokenLocker marks a locker as broken. StartLockerFix
 * records a locker as being fixed, queues the fix through the tray cloud service and publishes a
 * loading toast and a start message. HandleLockerFixCompletion ends the fix and removes that
 * locker's toasts. On success only, it unmarks the locker as broken; it then shows a success or
 * error toast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Languages;

namespace EvriLix.CorruptedLockers
{
    public class LockerChecksumFixManager : ILockerChecksumFixManager
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ITrayCloudGrpcService _trayCloudGrpcService;

        /// <summary>
        /// A locker stays here until HandleLockerFixCompletion is called for it; a failure in
        /// queueing removes it again.
        /// </summary>
        private HashSet<Guid> _lockersBeingFixed = new HashSet<Guid>();
        /// <summary>
        /// Filled by AddBrokenLocker and cleared per locker only by a successful completion; a
        /// failed fix leaves the locker marked.
        /// </summary>
        private HashSet<Guid> _lockersWithBrokenChecksum = new HashSet<Guid>();

        public LockerChecksumFixManager(
            IEventAggregator eventAggregator,
            ITrayCloudGrpcService trayCloudGrpcService)
        {
            _eventAggregator = eventAggregator;
            _trayCloudGrpcService = trayCloudGrpcService;
        }

        public void AddBrokenLocker(Guid lockerId)
        {
            _lockersWithBrokenChecksum.Add(lockerId);
        }

        public bool IsFixRunning()
        {
            // True while at least one locker sits between StartLockerFix and its completion.
            return _lockersBeingFixed.Any();
        }

        public bool IsLockerBeingFixed(Guid lockerId)
        {
            return _lockersBeingFixed.Contains(lockerId);
        }

        public bool IsLockerBroken(Guid lockerId)
        {
            return _lockersWithBrokenChecksum.Contains(lockerId);
        }

        public async Task StartLockerFix(Guid lockerId)
        {
            // Added before queueing so IsLockerBeingFixed is already true while the remote call is
            // pending.
            _lockersBeingFixed.Add(lockerId);

            try
            {
                await _trayCloudGrpcService.QueueFixLockerChecksum(lockerId);
            }
            catch
            {
                _lockersBeingFixed.Remove(lockerId);
                // Rethrown after the rollback, so no toast or start message is published for a fix
                // that was never queued.
                throw;
            }
            await _eventAggregator.PublishOnUIThreadAsync(
                new ToastNotificationWithLockerIdMessage(
                    Strings.FixingLockersLabel,
                    ToastNotificationResult.Loading,
                    false,
                    lockerId));
            await _eventAggregator.PublishOnUIThreadAsync(new LockerFixStartedMessage { LockerId = lockerId });
        }

        public async Task HandleLockerFixCompletion(Guid lockerId, bool success)
        {
            // Removing an id that was never added does nothing, since HashSet.Remove then just
            // returns false.
            _lockersBeingFixed.Remove(lockerId);

            await _eventAggregator.PublishOnUIThreadAsync(new LockerFixFinishedMessage { LockerId = lockerId, Success = success });
            // Clears the loading toast that StartLockerFix published, matched by locker id.
            await _eventAggregator.PublishOnUIThreadAsync(new RemoveToastNotificationsMessage(x => x.LockerId == lockerId));

            if (success)
            {
                _lockersWithBrokenChecksum.Remove(lockerId);
                await _eventAggregator.PublishOnUIThreadAsync(
                    new BasicToastNotificationMessage(
                        Strings.ItemsFixedLabel,
                        ToastNotificationResult.Success));
            }
            else
            {
                await _eventAggregator.PublishOnUIThreadAsync(
                    new BasicToastNotificationMessage(
                        Strings.FailedToFixItemsLabel,
                        ToastNotificationResult.Error));
            }
        }
    }
}
