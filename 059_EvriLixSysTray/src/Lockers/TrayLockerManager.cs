/*
 * Keeps the tray's in-memory list of lockers, held by the base class as ManagedLockers. Every
 * change is mirrored to the main app over gRPC and to MediatR listeners inside the tray. Add,
 * update, remove, rename and move all end in one of the Invoke* overrides, which convert managed
 * lockers to LockerWithErrors before sending them. Sync-status updates are filtered, so a call
 * that changes nothing raises no event. Losing or restoring the internet connection changes sync
 * status, and deleting the access token clears the whole list.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MediatR;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Cloud.Messages;
using EvriLix.Core.Extensions;
using EvriLix.Core.Lockers;
using EvriLix.Core.Settings;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.Data.Tray.MediatorMessages;
using EvriLix.FileSystem.Mounter.Enums;
using EvriLix.FileSystem.Mounter.Helpers;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using EvriLix.SysTray.Lockers.Interfaces;
using System.Collections.Generic;
using EvriLix.Core.Contracts;
using EvriLix.Data;

namespace EvriLix.SysTray.Lockers
{
    [AppScope(Scope.Tray)]
    public class TrayLockerManager : LockerManagerBase, ITrayLockerManager,
        INotificationHandler<InternetConnectionLost>, INotificationHandler<InternetConnectionRestored>, INotificationHandler<AccessTokenDeletedMessage>
    {
        private readonly ILockerShareStatusManager _lockerShareStatusManager;
        private readonly IUserSettingsManager _userSettingsManager;
        /// <summary>
        /// This is the main-app side of the gRPC link. Every Invoke* override and
        /// NotifyLockerPathChanged send through it.
        /// </summary>
        private readonly IMainAppLockerManagerGrpcService _appLockerManagerGrpcService;
        private readonly ILockerRenameHelper _lockerRenameHelper;
        /// <summary>
        /// Publishes the same changes as MediatR notifications inside the tray.
        /// </summary>
        private readonly IMediator _mediator;

        public TrayLockerManager(ILockerShareStatusManager lockerShareStatusManager, IUserSettingsManager userSettingsManager, IMainAppLockerManagerGrpcService appLockerManagerGrpcService, IMediator mediator, ILockerRenameHelper lockerRenameHelper, IMelranexLogger logger) : base(logger)
        {
            _lockerShareStatusManager = lockerShareStatusManager;
            _userSettingsManager = userSettingsManager;
            _appLockerManagerGrpcService = appLockerManagerGrpcService;
            _lockerRenameHelper = lockerRenameHelper;
            _mediator = mediator;
        }

        /// <summary>
        /// Passes the argument locker's own SyncProgress, so the call is dropped when both the
        /// status and that progress already match within 0.5.
        /// </summary>
        public void UpdateLockerSyncStatus(Locker locker, LockerStatus status)
        {
            UpdateLockerSyncStatus(locker.LockerId, status, locker.SyncProgress);
        }

        /// <summary>
        /// Unlike the Locker overload, this one resets progress to 0 when the locker leaves
        /// Syncing. For example, going from Syncing at 73 to any other status publishes progress 0.
        /// A call with the current status returns early.
        /// </summary>
        public void UpdateLockerSyncStatus(Guid lockerId, LockerStatus status)
        {
            var localLocker = GetLocker(lockerId);
            if (localLocker == null || localLocker.SyncStatus == status) return;

            double progress = localLocker.SyncProgress;
            if (localLocker.SyncStatus == LockerStatus.Syncing && status != LockerStatus.Syncing)
            {
                progress = 0;
            }

            UpdateLockerSyncStatus(lockerId, status, progress);
        }

        public void UpdateLockerSyncStatus(Locker locker, LockerStatus status, double progress)
        {
            UpdateLockerSyncStatus(locker.LockerId, status, progress);
        }

        public void UpdateLockerSyncStatus(Guid lockerId, LockerStatus status, double progress)
        {
            var localLocker = GetLocker(lockerId);
            // A call with the same status is dropped when EqualsToWithinTolerance reports the
            // progress as equal within 0.5. Because of this, small progress changes publish
            // nothing.
            if (localLocker == null ||
                (localLocker.SyncStatus == status && localLocker.SyncProgress.EqualsToWithinTolerance(progress, 0.5)))
                return;

            InvokeAndUpdateLockerSyncStatusChanged(localLocker, status, progress);
        }

        public void UpdateLockerSyncStatus(Locker locker, LockerStatus status, CloudError cloudError)
        {
            UpdateLockerSyncStatus(locker.LockerId, status, cloudError);
        }

        /// <summary>
        /// The cloud error is passed on together with the current progress. A call with the same
        /// status is dropped even if the error differs.
        /// </summary>
        public void UpdateLockerSyncStatus(Guid lockerId, LockerStatus status, CloudError cloudError)
        {
            var localLocker = GetLocker(lockerId);
            if (localLocker == null || localLocker.SyncStatus == status) return;

            InvokeAndUpdateLockerSyncStatusChanged(localLocker, status, localLocker.SyncProgress, cloudError);
        }

        /// <summary>
        /// Sends the current list again to the main app and to MediatR without changing it.
        /// </summary>
        public Task RefreshLockers()
        {
            InvokeLockersUpdated();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds new locker to internal collection
        /// <see cref="NotifyLockersUpdated"/>
        /// </summary>
        public void AddLocker(Locker locker)
        {
            AddLocker(locker, false);
        }

        /// <summary>
        /// A locker already present, matched by GetLocker, is merged in place and raises only a
        /// single-locker update. New lockers raise an added event and, unless ignoreChangeEvent is
        /// set, a list-wide update.
        /// </summary>
        public void AddLocker(Locker locker, bool ignoreChangeEvent)
        {
            if (locker == null)
                return;

            var localLocker = GetLocker(locker);

            if (localLocker == null)
            {
                var addedLocker = AddLocalLocker(locker);
                InvokeLockerAdded(addedLocker);
            }
            else
            {
                // The merge has already sent its own update, so the list-wide event is turned off
                // here.
                ignoreChangeEvent = true;
                UpdateInternalLocker(localLocker, locker);
            }

            if (!ignoreChangeEvent)
                InvokeLockersUpdated();
        }

        /// <summary>
        /// If no managed locker matches, UpdateInternalLocker returns silently. The same holds for
        /// the other UpdateLocker overloads.
        /// </summary>
        public void UpdateLocker(string path, Locker locker)
        {
            var localLocker = GetLocker(path);
            UpdateInternalLocker(localLocker, locker);
        }

        public void UpdateLocker(Guid lockerId, Locker locker)
        {
            var localLocker = GetLocker(lockerId);
            UpdateInternalLocker(localLocker, locker);
        }

        public void UpdateLocker(Locker locker)
        {
            var localLocker = GetLocker(locker.LockerId);
            UpdateInternalLocker(localLocker, locker);
        }

        private void UpdateInternalLocker(ManagedLocker localLocker, Locker sourceLocker)
        {
            if (localLocker == null)
                return;

            localLocker.Update(sourceLocker);

            InvokeLockerUpdated(localLocker);
        }

        /// <summary>
        /// Only cloud lockers take this flag, and no change event is raised. Listeners see the new
        /// value only on a later publish.
        /// </summary>
        public void UpdateLockerAccessibility(Guid lockerId, bool isNotAccessible)
        {
            var localLocker = GetLocker(lockerId);
            if (localLocker == null || localLocker.Type != LockerType.Cloud) return;

            localLocker.IsNotAccessible = isNotAccessible;
        }

        /// <summary>
        /// Adds lockers to the internal collection and removes the ones that don't exist in the source.
        /// <see cref="NotifyLockersUpdated"/>
        /// </summary>
        /// <param name="updatedLockers">Source of updated lockers list</param>
        public void UpdateLockers(Locker[]? updatedLockers) => UpdateLockers<Locker>(updatedLockers);

        public void UpdateLockers(LockerWithErrors[]? updatedLockers) => UpdateLockers<LockerWithErrors>(updatedLockers);

        /// <summary>
        /// Reconciles the list by path. Each source locker is added or merged without a list event.
        /// Each managed locker whose path is not in the source is removed. Then one list update is
        /// published. A null source changes nothing, while an empty array removes every locker.
        /// Paths are compared with string.Equals, which is ordinal and case-sensitive.
        /// </summary>
        private void UpdateLockers<T>(T[]? updatedLockers) where T : Locker
        {
            if (updatedLockers == null) return;

            foreach (var updatedLocker in updatedLockers)
            {
                AddLocker(updatedLocker, true);
            }

            // ToArray takes a snapshot, because RemoveLocker changes ManagedLockers while the loop
            // runs.
            foreach (var locker in ManagedLockers.ToArray())
            {
                if (!updatedLockers.Any(l => l.Path.Equals(locker.Path)))
                    RemoveLocker(locker.Path, true);
            }

            InvokeLockersUpdated();
        }

        /// <summary>
        /// Removes locker with matching path from the internal collection
        /// <see cref="NotifyLockersUpdated"/>
        /// </summary>
        /// <param name="path">Provided path of a locker to remove</param>
        public void RemoveLocker(string path)
        {
            RemoveLocker(path, false);
        }

        public void RemoveLocker(string path, bool ignoreChangeEvent)
        {
            var locker = GetLocker(path);
            if (locker == null)
                return;

            RemoveExistingLocker(locker, ignoreChangeEvent);
        }

        public void RemoveLocker(Locker locker)
        {
            RemoveLocker(locker.LockerId, false);
        }

        public void RemoveLocker(Locker locker, bool ignoreChangeEvent)
        {
            RemoveLocker(locker.LockerId, ignoreChangeEvent);
        }

        public void RemoveLocker(Guid lockerId)
        {
            RemoveLocker(lockerId, false);
        }

        public void RemoveLocker(Guid lockerId, bool ignoreChangeEvent)
        {
            var locker = GetLocker(lockerId);
            if (locker == null)
                return;

            RemoveExistingLocker(locker, ignoreChangeEvent);
        }

        public Task RenameLocker(Guid lockerId, string newName)
        {
            var locker = GetLocker(lockerId);

            return RenameLocker(locker, newName);
        }

        /// <summary>
        /// Returns with no effect for a null locker, a blank name, or a name that equals NewName,
        /// ignoring case, on either the passed or the managed locker. newPath is whatever Path
        /// holds after the helper returns. Only a Success result goes on to notify the main app,
        /// update settings for Local lockers, and raise an update event.
        /// </summary>
        public async Task RenameLocker(Locker? locker, string newName)
        {
            if (locker == null || string.IsNullOrWhiteSpace(newName) || newName.EqualsIgnoringCase(locker.NewName)) return;

            var internalLocker = GetLocker(locker);
            if (internalLocker == null || newName.EqualsIgnoringCase(internalLocker.NewName)) return;

            var oldPath = internalLocker.Path;

            var renameResult = await _lockerRenameHelper.TryRenameLocker(internalLocker, newName);
            if (renameResult != LockerRenameResult.Success) return;

            var newPath = internalLocker.Path;


            await NotifyLockerPathChanged(internalLocker, oldPath, newPath);

            if (internalLocker.Type == LockerType.Local)
            {
                RenameLockerInUserSettings(oldPath, newPath);
            }

            InvokeLockerUpdated(internalLocker);
        }

        /// <summary>
        /// Called only for Local lockers. The entry is matched by the exact old path.
        /// SingleOrDefault throws if two entries share that path. When no entry matches, settings
        /// are left untouched.
        /// </summary>
        private void RenameLockerInUserSettings(string oldPath, string newPath)
        {
            var lockers = _userSettingsManager.GetLocalLockers();
            var lockerToEdit = lockers.SingleOrDefault(x => x.Path == oldPath);
            if (lockerToEdit == null) return;

            lockerToEdit.Path = newPath;
            _userSettingsManager.SetLocalLockers(lockers, true);
        }

        public void UpdateLockerShareStatus(Guid lockerId, VaultSharableItem item)
        {
            // GetLocker's result is passed on to the share status manager as it is, even when no
            // locker matched.
            _lockerShareStatusManager.UpdateLockerShareStatus(GetLocker(lockerId), item);
        }

        /// <summary>
        /// A removed event is always sent for each locker. ignoreChangeEvent only suppresses the
        /// list-wide update, which UpdateLockers sends once at the end.
        /// </summary>
        private void RemoveExistingLocker(ManagedLocker locker, bool ignoreChangeEvent)
        {
            ManagedLockers.Remove(locker);
            InvokeLockerRemoved(locker);

            if (!ignoreChangeEvent)
                InvokeLockersUpdated();
        }

        public void ClearLockersList()
        {
            // No removed event is sent for each locker; only the list update is published.
            ManagedLockers.Clear();
            InvokeLockersUpdated();
        }

        public async Task MoveLocker(Locker locker, string newPath)
        {
            // GetLocker can return null here when the locker is not in the managed list.
            var internalLocker = GetLocker(locker);
            if (internalLocker == null) return;
            var oldPath = internalLocker.Path;

            // Unlike RenameLocker, this sets the path directly. There is no helper step and no
            // check that newPath differs.
            internalLocker.Path = newPath;

            await NotifyLockerPathChanged(internalLocker, oldPath, newPath);

            if (internalLocker.Type == LockerType.Local)
            {
                RenameLockerInUserSettings(oldPath, newPath);
            }

            InvokeLockerUpdated(internalLocker);
        }

        public Task Handle(InternetConnectionLost notification, CancellationToken cancellationToken)
        {
            // Each cloud locker is set to NotSynced through the Locker overload, which keeps its
            // current progress.
            Lockers.Where(l => l.IsCloudLocker()).ForEach(l =>
            {
                UpdateLockerSyncStatus(l, LockerStatus.NotSynced);
            });

            return Task.CompletedTask;
        }

        public Task Handle(InternetConnectionRestored notification, CancellationToken cancellationToken)
        {
            // Only lockers still marked NotSynced go back to None. Lockers that have already moved
            // to another status are left alone.
            Lockers.Where(l => l.SyncStatus == LockerStatus.NotSynced).ForEach(l =>
            {
                UpdateLockerSyncStatus(l, LockerStatus.None);
            });

            return Task.CompletedTask;
        }

        protected override void InvokeLockersUpdated()
        {
            // One converted array is shared by the gRPC call and the MediatR notification.
            var converted = Lockers.SelectToArray(x => new LockerWithErrors(x));

            _appLockerManagerGrpcService.UpdateLockers(converted);
            _mediator.Publish(new LockersUpdated(converted));
        }

        protected override void InvokeLockerAdded(ManagedLocker locker)
        {
            var converted = new LockerWithErrors(locker);

            _appLockerManagerGrpcService.AddLocker(converted);
            // On the MediatR side, an added locker is published as LockerUpdated. Only the gRPC
            // side tells an add apart from an update.
            _mediator.Publish(new LockerUpdated(converted));
        }

        protected override void InvokeLockerUpdated(ManagedLocker locker)
        {
            var converted = new LockerWithErrors(locker);
                
            _appLockerManagerGrpcService.UpdateLocker(converted);
            _mediator.Publish(new LockerUpdated(converted));
        }

        protected override void InvokeLockerRemoved(ManagedLocker locker)
        {
            // Only the id is sent, because the locker has already been taken out of the list.
            _appLockerManagerGrpcService.RemoveLocker(locker.LockerId);
            _mediator.Publish(new LockerRemoved(locker.LockerId));
        }

        protected async Task NotifyLockerPathChanged(ManagedLocker locker, string oldPath, string newPath)
        {
            // A MelranexClientGrpcException is swallowed, so rename and move still finish locally.
            // Other exceptions pass on to the caller.
            try
            {
                await _appLockerManagerGrpcService.NotifyLockerPathChanged(locker.LockerId, oldPath, newPath);
            }
            catch (MelranexClientGrpcException)
            {
                //Assume that server was not yet started, so we will not make any request 
                //due to keep dependency to maintain main app and tray startup independence.
                //This operation will not be performed as no collection's are persisted
                //until proper connection will be established.
            }
        }

        public Task Handle(AccessTokenDeletedMessage notification, CancellationToken cancellationToken)
        {
            // Losing the access token clears the tray's list and publishes the list update.
            ClearLockersList();
            return Task.CompletedTask;
        }

        #region ILockerManager

        /// <summary>
        /// These explicit ILockerManager members forward to the base class, so the interface sees
        /// the same lockers the tray manages.
        /// </summary>
        Locker[] ILockerManager.Lockers => Lockers;

        Locker ILockerManager.FindLocker(string lockerPath)
        {
            return base.FindLocker(lockerPath);
        }

        Locker ILockerManager.FindLocker(Guid lockerId)
        {
            return base.FindLocker(lockerId);
        }

        void ILockerManager.NotifyLockersUpdated()
        {
            base.NotifyLockersUpdated();
        }

        #endregion
    }
}
