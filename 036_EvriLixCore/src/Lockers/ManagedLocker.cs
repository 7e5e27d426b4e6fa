using System;
using System.Diagnostics;

using EvriLix.Core.Extensions;
using EvriLix.Data;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Lockers
{
    /// <summary>
    /// Widens the base locker with public setters for permission, access and share flags, and adds
    /// rename state.
    /// </summary>
    [DebuggerDisplay("{DebugName}")]
    public class ManagedLocker : Data.Lockers.Locker
    {
        public new AclEnum Permission
        {
            get => base.Permission;
            set => base.Permission = value;
        }

        public new bool IsNotAccessible
        {
            get => base.IsNotAccessible;
            set => base.IsNotAccessible = value;
        }

        public new bool IsShared
        {
            get => base.IsShared;
            set => base.IsShared = value;
        }

        public bool IsRenaming { get; set; }

        public ManagedLocker(Guid lockerId, Guid mappingId, LockerType type, string path, DateTime lastAccessed, int userId, int cloudCryptoVersion,
            string unitUrl, AclEnum permission, bool isNotAccessible = false, bool isShared = false)
            : base(lockerId, mappingId, type, path, lastAccessed, userId, cloudCryptoVersion, unitUrl, permission, isNotAccessible, isShared)
        {
        }

        /// <summary>
        /// Copies the sync state as well, because the base constructor takes only the identity and
        /// access fields. The error file list is shared by reference, not copied.
        /// </summary>
        public ManagedLocker(Data.Lockers.Locker locker)
            : base(locker.LockerId, locker.MappingId, locker.Type, locker.Path, locker.LastAccessed, locker.UserId, locker.CloudCryptoVersion, locker.UnitUrl, 
                locker.Permission, locker.IsNotAccessible, locker.IsShared)
        {
            SyncErrorFiles = locker.SyncErrorFiles;
            SyncStatus = locker.SyncStatus;
            SyncProgress = locker.SyncProgress;
            ErrorCode = locker.ErrorCode;
        }

        #region Rename Methods

        /// <summary>
        /// Marks the locker as "renaming", and sets the new name to be applied later on.
        /// </summary>
        /// <param name="newName">The desired name for this locker.</param>
        /// <exception cref="InvalidOperationException">Thrown if a rename is already in process.</exception>
        public void StartRename(string newName)
        {
            if (IsRenaming)
            {
                throw new InvalidOperationException("Locker is already being renamed.");
            }

            // Only one rename may be pending; NewName holds it until it is completed or cancelled.
            IsRenaming = true;
            NewName = newName;
        }

        /// <summary>
        /// This method should be called once the renaming has succeeded, in order to replace the Path with the new locker name, and to clear the NewName property.
        /// </summary>
        public void CompleteRename()
        {
            // Replace the folder name in the locker path with the new locker name. Ex: from "Locker.locker" to "NewLocker.locker".
            Path = Path.Substring(0, Path.Length - this.ContainerName().Length) + LockerContainerPath.Extended(NewName);
            CancelRename();
        }

        /// <summary>
        /// Marks the locker as "not renaming", and resets the NewName property back to an empty string.
        /// </summary>
        public void CancelRename()
        {
            // Resets to empty rather than null.
            NewName = string.Empty;
            IsRenaming = false;
        }

        #endregion
        
        public void Update(Data.Lockers.Locker newLocker)
        {
            if (newLocker is null)
            {
                return;
            }

            // The incoming path is passed through Extended before it is stored.
            string containerName = LockerContainerPath.Extended(newLocker.Path);

            // LockerId is kept, so the locker keeps its identity while every other field is taken
            // from newLocker.
            MappingId = newLocker.MappingId;
            Type = newLocker.Type;
            Path = containerName;
            LastAccessed = newLocker.LastAccessed;
            NewName = newLocker.NewName;
            UserId = newLocker.UserId;
            CloudCryptoVersion = newLocker.CloudCryptoVersion;

            Permission = newLocker.Permission;
            IsShared = newLocker.IsShared;
            UnitUrl = newLocker.UnitUrl;
            IsNotAccessible = newLocker.IsNotAccessible;
            SyncErrorFiles = newLocker.SyncErrorFiles;
            SyncStatus = newLocker.SyncStatus;
            SyncProgress = newLocker.SyncProgress;
            ErrorCode = newLocker.ErrorCode;
        }
    }
}
