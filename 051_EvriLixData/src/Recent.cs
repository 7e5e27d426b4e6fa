/*
 * Holds one locker entry: its ids, container path, display name, owner, crypto version and
 * permission, plus runtime sync state (status, progress, error files, error code) that is kept out
 * of JSON by JsonIgnore. Status changes go through the SyncStatus setter into SetSyncStatus, which
 * raises StatusChanged. Progress changes raise SyncProgressChanged and, for non-negative values,
 * switch the status to Syncing. Update copies another entry's fields onto this one and raises
 * PathChanged or StatusChanged only for the changes it detects. NameChanged applies a pending
 * NewName to the path's last segment.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;
using EvriLix.SharedLib;
using EvriLix.SystemBase;

namespace EvriLix.Data
{
    [Serializable]
    public class Recent
    {
        public Guid LockerId { get; protected set; }
        public Guid MappingId { get; protected set; }
        public string Path { get; set; }
        public DateTime LastAccessed { get; protected set; }
        public string NewName { get; set; }

        /// <summary>
        /// True when Path starts, ignoring case, with the default cloud locker path joined with
        /// this entry's UserId as a folder name.
        /// </summary>
        public bool IsCloudLocker => Path.StartsWith(IO.PathCombine(Constants.DefaultCloudLockerPath, $"{UserId}"), StringComparison.InvariantCultureIgnoreCase);
        public int UserId { get; protected set; }
        public AclEnum Permission { get; set; }
        public int CloudCryptoVersion { get; protected set; }

        [JsonIgnore]
        public string UnitUrl { get; set; }

        [field: NonSerialized]
        public event EventHandler StatusChanged;
        [field: NonSerialized]
        public event EventHandler SyncProgressChanged;
        [field: NonSerialized]
        public event EventHandler<(string OldPath, string NewPath)> PathChanged;

        private readonly LockerStatusEnum[] _mixIgnoreStatuses = { LockerStatusEnum.None, LockerStatusEnum.Synced, LockerStatusEnum.Offloaded };

        private LockerStatusEnum _syncStatus;
        private double _syncProgress;
        private List<SimplifiedNLCloudFile> _syncErrorFiles;
        private ErrorCodesEnum? _errorCode;


        public Recent(Guid lockerId, Guid mappingId, string path, DateTime lastAccessed, string newName, int userId, int cloudCryptoVersion, string unitUrl, AclEnum permission, bool isNotAccessible = false, bool isShared = false)
        {
            LockerId = lockerId;
            MappingId = mappingId;
            // Paths are stored in extended form here and in Update, so every comparison against
            // Path works on extended paths.
            Path = LockerContainerPath.Extended(path);
            LastAccessed = lastAccessed;
            NewName = newName;
            UserId = userId;
            CloudCryptoVersion = cloudCryptoVersion;
            Permission = permission;
            UnitUrl = unitUrl;
            IsNotAccessible = isNotAccessible;
            IsShared = isShared;
        }

        /// <summary>
        /// The hash depends only on LockerId, so two entries for the same locker hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return LockerId.GetHashCode();
        }

        [JsonIgnore]
        public string GetNameFromPath
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this.NewName))
                {
                    return this.ContainerName;
                }
                else
                {
                    return this.NewName;
                }
            }
        }

        [JsonIgnore]
        public bool HasNewestContainerVersion => CloudCryptoVersion > 2;

        /// <summary>
        /// Appending LockerId keeps sort keys distinct when two lockers share a name, e.g. "Docs"
        /// plus a Guid for each.
        /// </summary>
        [JsonIgnore]
        public string SortName => $"{this.GetNameFromPath}{this.LockerId}";

        [JsonIgnore]
        public string EncryptedPath
        {
            get
            {
                return IO.PathCombine(Path, "encrypted");
            }
        }

        [JsonIgnore]
        public string ContainerName
        {
            get
            {
                // Takes the text after the last backslash, e.g. "C:\L\Docs" gives "Docs"; a path
                // ending in a backslash gives an empty name.
                return Path.Split('\\').Last();
            }
        }

        [JsonIgnore]
        public string NameUnextended => LockerContainerPath.Unextended(this.GetNameFromPath);

        [JsonIgnore]
        public string ContainerNameUnextended => LockerContainerPath.Unextended(this.ContainerName);

        [JsonIgnore]
        public string NewNameUnextended => LockerContainerPath.Unextended(this.NewName);

        [JsonIgnore]
        public bool IsMainApp { get; set; }

        public bool IsNotAccessible { get; set; }

        public bool IsShared { get; set; }

        public void NameChanged()
        {
            // A blank unextended NewName means there is no pending rename.
            if (string.IsNullOrWhiteSpace(this.NewNameUnextended))
            {
                return;
            }

            // Cuts the current container name off the end and appends the extended new name, e.g.
            // "C:\L\Old" with NewName "New" becomes "C:\L\" plus Extended("New").
            this.Path = this.Path.Substring(0, this.Path.Length - this.ContainerName.Length) + LockerContainerPath.Extended(this.NewName);
            // Clearing NewName makes GetNameFromPath fall back to the renamed container name; only
            // StatusChanged is raised, not PathChanged.
            this.NewName = string.Empty;

            this.StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        [JsonIgnore]
        public LockerStatusEnum SyncStatus
        {
            get
            {
                return _syncStatus;
            }

            set
            {
                // SetSyncStatus is async void, so when it awaits DoFakeSync the new status is
                // stored only after the animation ends, and reading SyncStatus right after the
                // assignment can still return the old value.
                this.SetSyncStatus(value, this._syncStatus);
            }
        }

        private async void SetSyncStatus(LockerStatusEnum value, LockerStatusEnum oldValue)
        {
            if (value == oldValue)
            {
                return;
            }

            // In the main app, a WaitingForSync to Synced change first plays a progress animation;
            // during it the progress setter moves the status to Syncing, and Synced is stored
            // afterwards.
            if (IsMainApp && oldValue == LockerStatusEnum.WaitingForSync && value == LockerStatusEnum.Synced)
            {
                await DoFakeSync();
                value = LockerStatusEnum.Synced;
            }

            // Progress is reset before _syncStatus is assigned: the reset calls the progress
            // setter, which requests Syncing, and that request is a no-op only while the stored
            // status is still Syncing.
            if (oldValue == LockerStatusEnum.Syncing && value != LockerStatusEnum.Syncing)
            {
                this.SyncProgress = 0;
            }

            this._syncStatus = value;
            this.StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        [JsonIgnore]
        public string CloudTreeVersion { get; set; }

        [JsonIgnore]
        public double SyncProgress
        {
            get
            {
                return _syncProgress;
            }
            set
            {
                // Only the integer part counts, so 10.2 to 10.8 is ignored and not even stored.
                if ((int)_syncProgress == (int)value)
                {
                    return;
                }

                this._syncProgress = value;
                // Negative values are stored and reported without touching the status.
                if (value >= 0)
                {
                    this.SyncStatus = LockerStatusEnum.Syncing;
                }

                this.SyncProgressChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [JsonIgnore]
        public List<SimplifiedNLCloudFile> SyncErrorFiles
        {
            get
            {
                return _syncErrorFiles;
            }
            set
            {
                _syncErrorFiles = value;
            }
        }

        [JsonIgnore]
        public ErrorCodesEnum? ErrorCode
        {
            get
            {
                return _errorCode;
            }
            set
            {
                _errorCode = value;
            }
        }

        [JsonIgnore]
        public bool IsRestoring { get; set; }

        public void OnStatusChanged()
        {
            this.StatusChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task DoFakeSync()
        {
            // Steps from the current whole progress to 100, one point every 20 ms, so from 0 this
            // takes about two seconds and raises SyncProgressChanged on each step.
            for (var i = (int)SyncProgress; i < 100; i++)
            {
                await Task.Delay(20);
                SyncProgress += 1;
            }

            // The final reset to 0 leaves the status at Syncing, since 0 is non-negative.
            SyncProgress = 0;
        }

        public void Update(Recent newRecent)
        {
            if (newRecent is null)
            {
                return;
            }

            var oldPath = Path;
            var newPath = LockerContainerPath.Extended(newRecent.Path);
            // PathChanged is reported only when both the new path and the new NewName are
            // non-blank and either differs, ignoring case, from the current value.
            var pathIsChanged = !string.IsNullOrWhiteSpace(newPath) && !string.IsNullOrWhiteSpace(newRecent.NewName) && (!Path.Equals(newPath, StringComparison.InvariantCultureIgnoreCase) || !string.Equals(NewName, newRecent.NewName, StringComparison.InvariantCultureIgnoreCase));

            var isPropertyChanged = false;
            // The permission comparison is made before the fields below overwrite Permission.
            isPropertyChanged = Permission != newRecent.Permission;

            LockerId = newRecent.LockerId;
            MappingId = newRecent.MappingId;
            Path = newPath;
            LastAccessed = newRecent.LastAccessed;
            NewName = newRecent.NewName;
            UserId = newRecent.UserId;
            CloudCryptoVersion = newRecent.CloudCryptoVersion;
            Permission = newRecent.Permission;
            IsShared = newRecent.IsShared;
            UnitUrl = newRecent.UnitUrl;
            IsNotAccessible = newRecent.IsNotAccessible;

            // These write the backing fields directly, bypassing SetSyncStatus, so no fake sync or
            // progress reset happens; the error file lists are compared by reference.
            SetValue(ref this._syncErrorFiles, newRecent.SyncErrorFiles, () => isPropertyChanged = true);
            SetValue(ref this._syncStatus, newRecent.SyncStatus, () => isPropertyChanged = true);
            SetValue(ref this._errorCode, newRecent.ErrorCode, () => isPropertyChanged = true);

            // Events fire after every field is copied, so handlers see the new state.
            if (pathIsChanged)
            {
                this.PathChanged?.Invoke(this, (oldPath, newPath));
            }

            if (isPropertyChanged)
            {
                this.StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void SetValue<T>(ref T property, T value, Action onChange)
        {
            // Skips when both are null or Equals reports equality; a null old value with a
            // non-null new value counts as a change.
            if ((property == null && value == null) || (property?.Equals(value)).GetValueOrDefault())
            {
                return;
            }

            property = value;
            onChange?.Invoke();
        }
    }
}
