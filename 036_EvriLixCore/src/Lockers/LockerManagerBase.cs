using System;
using System.Collections.Generic;
using System.Linq;

using EvriLix.Core.Extensions;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Lockers.Events;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Core.Lockers
{
    /// <summary>
    /// Keeps the in-memory locker list and raises the change events. The list is not synchronized,
    /// so callers must serialize access.
    /// </summary>
    public abstract class LockerManagerBase
    {
        // Non-thread safe
        protected readonly List<ManagedLocker> ManagedLockers = new List<ManagedLocker>();

        protected readonly IMelranexLogger Logger;

        protected LockerManagerBase(IMelranexLogger logger)
        {
            Logger = logger;
        }

        /// <summary>
        /// Returns a snapshot array; later list changes do not affect it.
        /// </summary>
        public Data.Lockers.Locker[] Lockers => ManagedLockers.Cast<Data.Lockers.Locker>().ToArray();

        /// <summary>
        /// The event is fired when the lockers is updated somehow. For example:
        /// - Renaming
        /// - Changing the Download Reminder Time
        /// </summary>
        public event EventHandler LockersUpdated;

        /// <summary>
        /// The event is fired when a locally created locker, a downloaded cloud locker or a new default locker added to `LockerManager`. Not fired on `Mount`.
        /// </summary>
        public event EventHandler<Data.Lockers.Locker> LockerAdded;

        /// <summary>
        /// The event is fired when the corresponding property of Locker is updated somehow. For example:
        /// - Renaming, path is changed
        /// </summary>
        public event EventHandler<Data.Lockers.Locker> LockerUpdated;

        /// <summary>
        /// The event is fired when a cloud locker (currently available only for LeftSide) is removed from `LockerManager`. Not for `Unmount` or `Delete` methods.
        /// </summary>
        public event EventHandler<Data.Lockers.Locker> LockerRemoved;

        /// <summary>
        /// The event is fired when a cloud synchronization status has been changed by SyncStatusListener for any locker
        /// </summary>
        public event EventHandler<LockerSyncStatusEventArgs> LockerSyncStatusChanged;

        /// <summary>
        /// The event is fired when a locker path has been changed by any event
        /// </summary>
        public event EventHandler<LockerPathChangedEventArgs> LockerPathChanged;

        #region Public Methods

        public Data.Lockers.Locker FindLocker(string lockerPath) => GetLocker(lockerPath);

        public Data.Lockers.Locker FindLocker(Guid lockerId) => GetLocker(lockerId);

        public Data.Lockers.Locker FindLocker(Data.Lockers.Locker locker) => GetLocker(locker);

        public void NotifyLockersUpdated() => InvokeLockersUpdated();

        #endregion

        #region Internal Methods
        protected ManagedLocker GetLocker(string lockerPath)
        {
            // Path match ignores case, and the first match wins if paths repeat.
            return ManagedLockers.FirstOrDefault(l => l.Path.EqualsIgnoringCase(lockerPath));
        }

        protected ManagedLocker GetLocker(Guid lockerId)
        {
            return ManagedLockers.FirstOrDefault(l => l.LockerId == lockerId);
        }

        protected ManagedLocker GetLocker(Data.Lockers.Locker locker)
        {
            // Id and container name must both match. The path is compared only when neither side
            // is a cloud locker, because cloud lockers may sit at different local paths.
            return ManagedLockers?.FirstOrDefault(l =>
                l.LockerId == locker.LockerId &&
                l.ContainerName() == locker.ContainerName() &&
                (locker.IsCloudLocker() || l.IsCloudLocker() || l.Path.Equals(locker.Path, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Adds without raising LockerAdded or LockersUpdated, unlike AddLocker.
        /// </summary>
        protected ManagedLocker AddLocalLocker(Data.Lockers.Locker locker)
        {
            var managedLocker = new ManagedLocker(locker);
            ManagedLockers.Add(managedLocker);

            return managedLocker;
        }

        /// <summary>
        /// Raises LockerAdded before LockersUpdated, so handlers of the first already see the
        /// locker in the list.
        /// </summary>
        protected void AddLocker(ManagedLocker locker)
        {
            ManagedLockers.Add(locker);

            InvokeLockerAdded(locker);
            NotifyLockersUpdated();
        }

        protected virtual void InvokeLockersUpdated()
        {
            LockersUpdated?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void InvokeLockerAdded(ManagedLocker locker)
        {
            LockerAdded?.Invoke(this, locker);
        }

        protected virtual void InvokeLockerUpdated(ManagedLocker locker)
        {
            LockerUpdated?.Invoke(this, locker);
        }

        protected virtual void InvokeLockerRemoved(ManagedLocker locker)
        {
            LockerRemoved?.Invoke(this, locker);
        }

        protected void InvokeLockerSyncStatusChanged(ManagedLocker locker, LockerStatus oldStatus, double oldProgress)
        {
            // Copies the error file list so handlers do not share the locker's list.
            LockerSyncStatusChanged?.Invoke(this, new LockerSyncStatusEventArgs(locker, oldStatus, oldProgress, locker.SyncErrorFiles?.ToArray(), locker.ErrorCode));
        }

        protected void InvokeLockerSyncStatusChanged(ManagedLocker locker, LockerStatus oldStatus, double oldProgress, SimplifiedNLCloudFile[] syncErrorFiles, SyncErrorCode? errorCode)
        {
            LockerSyncStatusChanged?.Invoke(this, new LockerSyncStatusEventArgs(locker, oldStatus, oldProgress, syncErrorFiles, errorCode));
        }

        protected void InvokeLockerPathChanged(ManagedLocker locker, string oldPath, string newPath)
        {
            LockerPathChanged?.Invoke(this, new LockerPathChangedEventArgs(locker, oldPath, newPath));
        }

        protected void InvokeAndUpdateLockerSyncStatusChanged(ManagedLocker locker, LockerStatus newStatus, double newProgress)
        {
            // Old values are captured before the update so the event carries both states.
            var oldStatus = locker.SyncStatus;
            var oldProgress = locker.SyncProgress;

            locker.SyncProgress = newProgress;
            // Status is set after progress, so anything watching status sees the new progress
            // already in place.
            locker.SyncStatus = newStatus;

            InvokeLockerSyncStatusChanged(locker, oldStatus, oldProgress);
        }

        protected void InvokeAndUpdateLockerSyncStatusChanged(ManagedLocker locker, LockerStatus newStatus, double newProgress, CloudError cloudError) =>
            InvokeAndUpdateLockerSyncStatusChanged(locker, newStatus, newProgress, cloudError?.SyncErrorFiles, cloudError?.ErrorCode);

        protected void InvokeAndUpdateLockerSyncStatusChanged(ManagedLocker locker, LockerStatus newStatus, double newProgress, SimplifiedNLCloudFile[] syncErrorFiles, SyncErrorCode? errorCode)
        {
            var oldStatus = locker.SyncStatus;
            var oldProgress = locker.SyncProgress;

            // A null input clears the error files; otherwise the list is a copy, so changes to the
            // caller's array do not reach the locker.
            locker.SyncErrorFiles = syncErrorFiles != null ? new List<SimplifiedNLCloudFile>(syncErrorFiles) : null;
            locker.ErrorCode = errorCode;

            locker.SyncProgress = newProgress;
            locker.SyncStatus = newStatus;

            InvokeLockerSyncStatusChanged(locker, oldStatus, oldProgress, syncErrorFiles, errorCode);
        }

        #endregion
    }
}
