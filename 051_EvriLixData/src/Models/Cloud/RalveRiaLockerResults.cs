using System;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;

namespace EvriLix.Data.Models.Cloud
{
    /// <summary>
    /// A locker that the sync core created: its properties and keys, and the path it was created at.
    /// </summary>
    public class RalveRiaCreateLockerResult : RalveRiaResult
    {
        public string Name { get; set; }
        public string ItemId { get; set; }
        public string LockerPath { get; set; }
        public string LastUsedAt { get; set; }
        public bool IsRemoteLocker { get; set; }
        public int CryptoVersion { get; set; }
        public AclEnum Permission { get; set; }
        public byte[] ContainerEncryptionSecretKey { get; set; }
        public byte[] ContainerSigningSecretKey { get; set; }
        public byte[] VolumeKey { get; set; }
    }

    /// <summary>
    /// The user's cloud storage quota.
    /// </summary>
    public class RalveRiaGetQuotaResult : RalveRiaResult
    {
        public RalveRiaUserCloudQuota Quota { get; set; }
    }

    /// <summary>
    /// The link that shares one file.
    /// </summary>
    public class RalveRiaShareFileViaLinkResult : RalveRiaResult
    {
        public ShareFileViaLinkData ShareFileViaLinkData { get; set; }
    }

    /// <summary>
    /// The link that shares a whole locker.
    /// </summary>
    public class RalveRiaShareLockerViaLinkResult : RalveRiaResult
    {
        public ShareLockerViaLinkData ShareLockerViaLinkData { get; set; }
    }

    /// <summary>
    /// The ids of the files that could not be deleted for good.
    /// </summary>
    public class RalveRiaHardDeleteFilesResult : RalveRiaResult
    {
        public Guid[] FailedFilesIds { get; set; }
    }

    /// <summary>
    /// The ids of the files that could not be restored from the trash.
    /// </summary>
    public class RalveRiaRestoreFilesResult : RalveRiaResult
    {
        public Guid[] FailedFilesIds { get; set; }
    }

    /// <summary>
    /// A locker's deleted files, as the sync core lists them.
    /// </summary>
    public class RalveRiaLockerListSoftDeletedFilesResult : RalveRiaResult
    {
        public RalveRiaTreeMetadataNodeInfo[] FileNodesInfos { get; set; }
    }
}
