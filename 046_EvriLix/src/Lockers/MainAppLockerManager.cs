/*
 * Keeps the main app's copy of the locker list in ManagedLockers, fed by UpdateLockers, AddLocker,
 * UpdateLocker, RemoveLocker and NotifyLockerPathChanged. Each change becomes .NET events and
 * event-aggregator messages, and the Invoke overrides raise LockersUpdated, LockerAdded,
 * LockerUpdated and LockerRemoved. Sync status changes are filtered so unchanged values raise
 * nothing, and a jump from Syncing to Synced is replayed as a short, stepped Uploading run.
 * Renames are passed to the tray's gRPC service and change no local state here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Lockers;
using EvriLix.Data;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Lockers.Events;
using EvriLix.Data.Models;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Lockers
{
    [AppScope(Scope.Tray, true)]
    public class MainAppLockerManager : LockerManagerBase, IMainAppLockerManager
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ITrayCloudGrpcService _trayCloudGrpcService;

        public MainAppLockerManager(IEventAggregator eventAggregator, ITrayCloudGrpcService trayCloudGrpcService, IMelranexLogger logger)
            : base(logger)
        {
            _trayCloudGrpcService = trayCloudGrpcService;
            _eventAggregator = eventAggregator;
        }

        public event EventHandler? LockersUpdated;

        public event EventHandler<Locker>? LockerAdded;
        public event EventHandler<Locker>? LockerUpdated;
        public event EventHandler<Locker>? LockerRemoved;

        public event EventHandler<LockerPathChangedEventArgs>? LockerPathChanged;

        public void UpdateLockerSyncStatus(Locker locker, LockerStatus status)
        {
            // Keeps the locker's current progress while changing status.
            UpdateLockerSyncStatus(locker.LockerId, status, locker.SyncProgress);
        }

        public void UpdateLockerSyncStatus(Guid lockerId, LockerStatus status)
        {
            // Unknown lockers and unchanged statuses are ignored here, before any progress
            // handling.
            Locker? locker = FindLocker(lockerId);
            if (locker is null || locker.SyncStatus == status)
            {
                return;
            }

            double syncProgress = locker.SyncProgress;
            // Leaving Uploading resets progress to 0 so an upload percentage is not carried into
            // the new status; other transitions keep the current progress.
            if (locker.SyncStatus == LockerStatus.Uploading && status != LockerStatus.Uploading)
            {
                syncProgress = 0.0;
            }

            UpdateLockerSyncStatus(lockerId, status, syncProgress);
        }

        public void UpdateLockerSyncStatus(Locker locker, LockerStatus status, double progress)
        {
            UpdateLockerSyncStatus(locker.LockerId, status, progress);
        }

        public void UpdateLockerSyncStatus(Guid lockerId, LockerStatus status, double progress)
        {
            var lockerToUpdate = GetLocker(lockerId);
            // && binds tighter than ||: the call is skipped when the locker is unknown, or when
            // the status is unchanged and the progress check against 0.5 also passes.
            if (lockerToUpdate is null ||
                lockerToUpdate.SyncStatus == status &&
                lockerToUpdate.SyncProgress.EqualsToWithinTolerance(progress, 0.5))
            {
                return;
            }

            // Syncing to Synced is not applied directly: DoFakeSync runs in the background from
            // the current progress truncated to int and sets Synced itself, so this method returns
            // before the final status is set.
            if (lockerToUpdate.SyncStatus == LockerStatus.Syncing && status == LockerStatus.Synced)
            {
                TaskRunner.Run(DoFakeSync, lockerToUpdate, (int)lockerToUpdate.SyncProgress, status);
                return;
            }

            InvokeAndUpdateLockerSyncStatusChanged(lockerToUpdate, status, progress);
        }

        public Task RefreshLockers()
        {
            NotifyLockersUpdated();
            return Task.CompletedTask;
        }

        public Task RenameLocker(Guid lockerId, string newName)
        {
            Logger.Info($"Initiating rename for the locker {lockerId}");
            return _trayCloudGrpcService.RenameLocker(lockerId, newName);
        }

        public Task RenameLocker(Locker locker, string newName)
        {
            Logger.Info($"Initiating rename for the locker {locker.LockerId}");
            return _trayCloudGrpcService.RenameLocker(locker.LockerId, newName);
        }

        public Task NotifyLockerPathChanged(Guid lockerId, string oldPath, string newPath)
        {
            var lockerToUpdate = GetLocker(lockerId);
            // The ! assumes the locker is known. An identical path (case-sensitive comparison)
            // raises nothing; otherwise the path is stored and LockerPathChanged carries the
            // caller's oldPath.
            if (lockerToUpdate!.Path.Equals(newPath))
            {
                return Task.CompletedTask;
            }

            lockerToUpdate.Path = newPath;
            InvokeLockerPathChanged(lockerToUpdate, oldPath, newPath);

            return Task.CompletedTask;
        }

        /// <summary>
        /// All three overloads resolve to the managed instance from the list; an unknown path or id
        /// is a no-op.
        /// </summary>
        public void RemoveLocker(string path)
        {
            var locker = GetLocker(path);
            RemoveExistingLocker(locker);
        }

        public void RemoveLocker(Locker locker)
        {
            var lockerToRemove = GetLocker(locker.LockerId);
            RemoveExistingLocker(lockerToRemove);
        }

        public void RemoveLocker(Guid lockerId)
        {
            var lockerToRemove = GetLocker(lockerId);
            RemoveExistingLocker(lockerToRemove);
        }

        private void RemoveExistingLocker(ManagedLocker? locker)
        {
            if (locker is null)
            {
                return;
            }

            // Removal comes before the notifications, so handlers of LockersUpdated and
            // LockerRemoved see the list without this locker.
            ManagedLockers.Remove(locker);
            NotifyLockersUpdated();
            InvokeLockerRemoved(locker);
        }

        private async Task DoFakeSync(ManagedLocker locker, int startValue, LockerStatus finalStatus)
        {
            // Example: startValue 97 reports Uploading at 97, 98 and 99, 20 ms apart, then
            // finalStatus at 100, about 80 ms in all; a startValue of 100 or more skips the loop.
            await Task.Delay(20);

            for (int i = startValue; i < 100; i++)
            {
                InvokeAndUpdateLockerSyncStatusChanged(locker, LockerStatus.Uploading, i);
                await Task.Delay(20);
            }

            InvokeAndUpdateLockerSyncStatusChanged(locker, finalStatus, 100);
        }

        private async Task UpdateLocker(ManagedLocker existingLocker, Locker otherLocker)
        {
            // Both paths are taken before Update overwrites existingLocker, and both go through
            // LockerContainerPath.Extended so they are compared in the same form.
            string oldPath = LockerContainerPath.Extended(existingLocker.Path);
            string newPath = LockerContainerPath.Extended(otherLocker.Path);
            // A blank incoming path never counts as a rename, and neither does a difference in
            // letter case alone.
            bool isRenamed = !string.IsNullOrWhiteSpace(newPath) && !oldPath.EqualsIgnoringCase(newPath);
            bool permissionChanged = existingLocker.Permission != otherLocker.Permission;

            existingLocker.Update(otherLocker);

            // Notifications go out in this order: the awaited permission message on the UI thread,
            // then LockerPathChanged, then LockerUpdated.
            if (permissionChanged)
            {
                await _eventAggregator.PublishOnUIThreadAsync(new PermissionChangedForLockerMessage(existingLocker.LockerId));
            }

            if (isRenamed)
            {
                InvokeLockerPathChanged(existingLocker, oldPath, newPath);
            }

            InvokeLockerUpdated(existingLocker);
        }

        protected override void InvokeLockersUpdated()
        {
            LockersUpdated?.Invoke(this, EventArgs.Empty);
        }

        protected override void InvokeLockerAdded(ManagedLocker locker)
        {
            LockerAdded?.Invoke(this, locker);
        }

        protected override void InvokeLockerUpdated(ManagedLocker locker)
        {
            LockerUpdated?.Invoke(this, locker);
        }

        protected override void InvokeLockerRemoved(ManagedLocker locker)
        {
            LockerRemoved?.Invoke(this, locker);
        }

        protected void InvokeLockerPathChanged(ManagedLocker locker, string oldPath, string newPath)
        {
            LockerPathChanged?.Invoke(this, new LockerPathChangedEventArgs(locker, oldPath, newPath));
        }

        public Task UpdateLockers(LockerWithErrors[] lockers)
        {
            // The incoming array replaces the whole list; lockers missing from it are dropped
            // without per-locker LockerRemoved events, and the change is announced only through
            // NotifyLockersUpdated.
            var updatedLockers = lockers.SelectToArray(l => new ManagedLocker(l));
            ManagedLockers.Clear();
            ManagedLockers.AddRange(updatedLockers);
            NotifyLockersUpdated();
            return Task.CompletedTask;
        }

        public Task AddLocker(LockerWithErrors locker)
        {
            // Adding a locker whose id is already known updates it instead, so a repeated add
            // becomes an update.
            var existingLocker = GetLocker(locker.LockerId);
            if (existingLocker is null)
            {
                AddLocker(new ManagedLocker(locker));
                return Task.CompletedTask;
            }

            return UpdateLocker(existingLocker, locker);
        }

        public Task UpdateLocker(LockerWithErrors locker)
        {
            var existingLocker = GetLocker(locker.LockerId);
            // Unknown ids are ignored rather than added.
            return existingLocker is null ? Task.CompletedTask : UpdateLocker(existingLocker, locker);
        }

        /// <summary>
        /// Explicit ILockerManager members forward to the inherited implementations.
        /// </summary>
        Locker[] ILockerManager.Lockers => base.Lockers;

        Locker? ILockerManager.FindLocker(string lockerPath) => FindLocker(lockerPath);

        Locker? ILockerManager.FindLocker(Guid lockerId) => FindLocker(lockerId);

        void ILockerManager.NotifyLockersUpdated() => NotifyLockersUpdated();
    }
}
