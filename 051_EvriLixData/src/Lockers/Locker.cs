using System;
using System.Collections.Generic;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;
using Newtonsoft.Json;

namespace EvriLix.Data.Lockers
{
    /// <summary>
    /// A locker as the lockers managers hold it: its identity, where it is mounted, the user's access
    /// to it, and its last known sync state. Identity and access are set by the constructor and by
    /// ManagedLocker; the sync state is public.
    /// </summary>
    [Serializable]
    public class Locker
    {
        public Guid LockerId { get; protected set; }
        public Guid MappingId { get; protected set; }
        public LockerType Type { get; protected set; }
        public string Path { get; set; }
        public DateTime LastAccessed { get; protected set; }
        public string NewName { get; protected set; }
        public int UserId { get; protected set; }
        public int CloudCryptoVersion { get; protected set; }
        public string UnitUrl { get; protected set; }
        public AclEnum Permission { get; protected set; }
        public bool IsNotAccessible { get; protected set; }
        public bool IsShared { get; protected set; }

        public LockerStatus SyncStatus { get; set; }
        public double SyncProgress { get; set; }
        public List<SimplifiedNLCloudFile> SyncErrorFiles { get; set; }
        public SyncErrorCode? ErrorCode { get; set; }
        /// <summary>
        /// Set while 013's MounterHelper restores the locker's container.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsRestoring { get; set; }

        public Locker(Guid lockerId, LockerType type, string path, DateTime lastAccessed, int userId, int cloudCryptoVersion,
            AclEnum permission, bool isNotAccessible = false, bool isShared = false)
            : this(lockerId, Guid.Empty, type, path, lastAccessed, userId, cloudCryptoVersion, string.Empty, permission, isNotAccessible, isShared)
        {
        }

        [JsonConstructor]
        public Locker(Guid lockerId, Guid mappingId, LockerType type, string path, DateTime lastAccessed, int userId, int cloudCryptoVersion,
            string unitUrl, AclEnum permission, bool isNotAccessible = false, bool isShared = false)
        {
            LockerId = lockerId;
            MappingId = mappingId;
            Type = type;
            Path = LockerContainerPath.Extended(path);
            LastAccessed = lastAccessed;
            NewName = string.Empty;
            UserId = userId;
            CloudCryptoVersion = cloudCryptoVersion;
            UnitUrl = unitUrl;
            Permission = permission;
            IsNotAccessible = isNotAccessible;
            IsShared = isShared;
        }

        /// <summary>
        /// Lockers are the same locker when their ids are.
        /// </summary>
        public override int GetHashCode()
        {
            return LockerId.GetHashCode();
        }

        /// <summary>
        /// The locker's name, as the user sees it, from its path.
        /// </summary>
        public string GetNameFromPath() => LockerContainerPath.GetUnextendedName(Path);
    }
}
