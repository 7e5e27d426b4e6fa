/*
 * Keeps the application's locker list in step with the cloud app and turns cloud changes into
 * locker events. The constructor subscribes to four cloud events. A full locker list replaces the
 * stored ManagedLocker list, single updates add or merge one locker, status changes merge only
 * into known lockers, and progress reports go through the sync status path. Every sync status
 * change funnels into the Guid overload of UpdateLockerSyncStatus. That overload drops unchanged
 * updates, and a locker leaving Removing for Synced gets a stepped progress run in the background
 * instead of a jump. The ILockerManager members at the end only forward to the base class.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Cloud.Messages;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Lockers;
using EvriLix.Data;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Lockers.Events;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Lockers
{
    [AppScope(Scope.Single, isGlobal: true)]
    public class LockerManager : LockerManagerBase, ILockerManager
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ICloudApp _cloudApp;

        /// <summary>
        /// The handlers stay subscribed for the life of the instance and run synchronously on
        /// whatever thread the cloud app raises its events on.
        /// </summary>
        public LockerManager(IEventAggregator eventAggregator, ICloudApp cloudApp)
        {
            _eventAggregator = eventAggregator;
            _cloudApp = cloudApp;
            _cloudApp.LockersReceived += OnLockersReceived;
            _cloudApp.LockerUpdated += OnLockerUpdated;
            _cloudApp.LockerStatusChanged += OnLockerStatusChanged;
            _cloudApp.LockerSyncProgressChanged += OnLockerSyncProgressChanged;
        }

        /// <summary>
        /// Uses the progress carried by the passed Locker object, not the stored copy, then defers
        /// to the Guid overload that takes progress.
        /// </summary>
        public void UpdateLockerSyncStatus(Locker locker, LockerStatus status)
        {
            UpdateLockerSyncStatus(locker.LockerId, status, locker.SyncProgress);
        }

        /// <summary>
        /// Looks the locker up with FindLocker and keeps its stored progress, except that leaving
        /// Syncing resets progress to 0: a locker Syncing at 73 that turns Synced is passed on with
        /// 0. Unknown lockers and an unchanged status are ignored.
        /// </summary>
        public void UpdateLockerSyncStatus(Guid lockerId, LockerStatus status)
        {
            var existingLocker = FindLocker(lockerId);
            if (existingLocker == null || (existingLocker.SyncStatus == status))
            {
                return;
            }

            var progress = existingLocker.SyncProgress;
            if (existingLocker.SyncStatus == LockerStatus.Syncing && status != LockerStatus.Syncing)
            {
                progress = 0.0;
            }
            UpdateLockerSyncStatus(lockerId, status, progress);
        }

        public void UpdateLockerSyncStatus(Locker locker, LockerStatus status, double progress)
        {
            UpdateLockerSyncStatus(locker.LockerId, status, progress);
        }

        /// <summary>
        /// Every status change ends here. Because &amp;&amp; binds tighter than ||, the call is
        /// skipped when the locker is unknown, or when the status is the same and the progress is
        /// within 0.5 of the stored value. Syncing 40.2 followed by Syncing 40.5 is dropped, while
        /// Syncing 40.2 followed by Syncing 41.0 goes on.
        /// </summary>
        public void UpdateLockerSyncStatus(Guid lockerId, LockerStatus status, double progress)
        {
            var existingLocker = GetLocker(lockerId);
            if (existingLocker == null || existingLocker.SyncStatus == status && existingLocker.SyncProgress.EqualsToWithinTolerance(progress, 0.5))
            {
                return;
            }

            // Removing to Synced does not jump: DoFakeSync runs in the background from the stored
            // progress truncated to int (37.8 starts at 37), and the progress argument is not used
            // in this branch.
            if (existingLocker.SyncStatus == LockerStatus.Removing && status == LockerStatus.Synced)
            {
                TaskRunner.Run(DoFakeSync, existingLocker, (int)existingLocker.SyncProgress, status);
            }
            else
            {
                InvokeAndUpdateLockerSyncStatusChanged(existingLocker, status, progress);
            }
        }

        /// <summary>
        /// Only re-raises the lockers-updated notification; nothing is fetched, and the returned
        /// task is already complete.
        /// </summary>
        public Task RefreshLockers()
        {
            NotifyLockersUpdated();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only forwards to the cloud app; the stored locker is not changed here.
        /// </summary>
        public Task RenameLocker(Locker locker, string newName)
        {
            return _cloudApp.RenameLocker(locker, newName);
        }

        public void RemoveLocker(string path)
        {
            var locker = GetLocker(path);
            RemoveExistingLocker(locker);
        }

        public void RemoveLocker(EvriLix.Data.Lockers.Locker locker)
        {
            var storedLocker = GetLocker(locker.LockerId);
            RemoveExistingLocker(storedLocker);
        }

        /// <summary>
        /// Null means the lookup found nothing, so no notification is raised for an unknown path or
        /// id.
        /// </summary>
        private void RemoveExistingLocker(ManagedLocker? locker)
        {
            if (locker == null)
            {
                return;
            }

            NotifyLockersUpdated();
            InvokeLockerRemoved(locker);
        }

        /// <summary>
        /// Treats the array as the complete list: stored lockers are replaced, each new one raises
        /// an added event, and one lockers-updated notification follows. Lockers missing from the
        /// new array are dropped without a removed event, and an empty array clears the list.
        /// </summary>
        private void OnLockersReceived(object? sender, EvriLix.Data.Models.LockerWithErrors[] e)
        {
            var managedLockers = e.Select(l => new ManagedLocker(l)).ToArray();

            ManagedLockers.Clear();
            ManagedLockers.AddRange(managedLockers);

            managedLockers.ForEach(InvokeLockerAdded);
            NotifyLockersUpdated();
        }

        /// <summary>
        /// Unknown ids are added as new lockers; known ones are merged through UpdateLocker.
        /// </summary>
        private void OnLockerUpdated(object? sender, EvriLix.Data.Models.LockerWithErrors e)
        {
            var existingLocker = GetLocker(e.LockerId);
            if (existingLocker == null)
            {
                AddLocker(new ManagedLocker(e));
                return;
            }

            UpdateLocker(existingLocker, e);
        }

        /// <summary>
        /// Unlike OnLockerUpdated, a status change for an unknown locker is ignored rather than
        /// added.
        /// </summary>
        private void OnLockerStatusChanged(object? e, EvriLix.Data.Lockers.Locker locker)
        {
            var existingLocker = GetLocker(locker.LockerId);
            if (existingLocker == null)
            {
                return;
            }

            UpdateLocker(existingLocker, locker);
        }

        /// <summary>
        /// Any progress report forces the Syncing status with the reported progress.
        /// </summary>
        private void OnLockerSyncProgressChanged(object? e, SimpleLockerRequest request)
        {
            UpdateLockerSyncStatus(request.Locker, LockerStatus.Syncing, request.SyncProgress);
        }

        /// <summary>
        /// Steps progress from startValue up to 99, one step per 20 ms, then sets finalStatus at
        /// 100. Starting from 40 that is 60 Syncing steps, about 1.2 s. A start of 100 or more
        /// skips the loop and sets the final status at once. Each step calls
        /// InvokeAndUpdateLockerSyncStatusChanged directly, so the 0.5 tolerance check is bypassed.
        /// </summary>
        private async Task DoFakeSync(ManagedLocker locker, int startValue, LockerStatus finalStatus)
        {
            await Task.Delay(20);
            for (var i = startValue; i < 100; i++)
            {
                InvokeAndUpdateLockerSyncStatusChanged(locker, LockerStatus.Syncing, i);
                await Task.Delay(20);
            }

            InvokeAndUpdateLockerSyncStatusChanged(locker, finalStatus, 100);
        }

        /// <summary>
        /// All comparisons are taken before existingLocker.Update overwrites the stored values, so
        /// they compare old against new; taken after Update, every flag would be false.
        /// </summary>
        private void UpdateLocker(ManagedLocker existingLocker, Locker otherLocker)
        {
            string? oldLockerContainerPath = LockerContainerPath.Extended(existingLocker.Path);
            string? newLockerContainerPath = LockerContainerPath.Extended(otherLocker.Path);
            // A blank new container path never counts as a change, and paths differing only in
            // case count as equal.
            var containerPathHasChanged = !string.IsNullOrWhiteSpace(newLockerContainerPath) && !oldLockerContainerPath.EqualsIgnoringCase(newLockerContainerPath);

            var syncRelatedPropertiesHaveChanged = existingLocker.Permission != otherLocker.Permission ||
                                                   existingLocker.SyncErrorFiles != otherLocker.SyncErrorFiles ||
                                                   existingLocker.SyncStatus != otherLocker.SyncStatus ||
                                                   existingLocker.ErrorCode != otherLocker.ErrorCode;

            var syncStatusHasChanged = existingLocker.SyncStatus != otherLocker.SyncStatus;

            // Runs before Update, so the Guid overload still sees the old status; this is how a
            // Removing to Synced change gets the stepped progress run.
            if (syncRelatedPropertiesHaveChanged)
            {
                UpdateLockerSyncStatus(existingLocker, otherLocker.SyncStatus, otherLocker.SyncProgress);
            }

            existingLocker.Update(otherLocker);
            if (containerPathHasChanged)
            {
                InvokeLockerPathChanged(existingLocker, oldLockerContainerPath, newLockerContainerPath);
            }

            InvokeLockerUpdated(existingLocker);
            // syncStatusHasChanged was captured before the status update above, so the message is
            // still published after the new status is applied; it carries the path as it is after
            // Update.
            if (syncStatusHasChanged)
            {
                _eventAggregator.PublishOnUIThread(new LockerSyncStatusUpdatedMessage(existingLocker.Path));
            }
        }

        /// <summary>
        /// These explicit interface members map ILockerManager onto the base class's list, events
        /// and lookups.
        /// </summary>
        Locker[] ILockerManager.Lockers => Lockers;

        event EventHandler ILockerManager.LockersUpdated {
            add => LockersUpdated += value;
            remove => LockersUpdated -= value;
        }

        event EventHandler<Locker> ILockerManager.LockerAdded {
            add => LockerAdded += value;
            remove => LockerAdded -= value;
        }

        event EventHandler<Locker> ILockerManager.LockerUpdated {
            add => LockerUpdated += value;
            remove => LockerUpdated -= value;
        }

        event EventHandler<Locker> ILockerManager.LockerRemoved {
            add => LockerRemoved += value;
            remove => LockerRemoved -= value;
        }

        event EventHandler<LockerSyncStatusEventArgs> ILockerManager.LockerSyncStatusChanged {
            add => LockerSyncStatusChanged += value;
            remove => LockerSyncStatusChanged -= value;
        }

        event EventHandler<LockerPathChangedEventArgs> ILockerManager.LockerPathChanged {
            add => LockerPathChanged += value;
            remove => LockerPathChanged -= value;
        }

        Locker? ILockerManager.FindLocker(string lockerPath) => FindLocker(lockerPath);

        Locker? ILockerManager.FindLocker(Guid lockerId) => FindLocker(lockerId);

        void ILockerManager.NotifyLockersUpdated() => NotifyLockersUpdated();
    }
}
