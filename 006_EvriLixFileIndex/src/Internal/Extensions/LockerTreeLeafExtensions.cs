/*
 * Maps a file leaf of the locker tree to a cache item, an index file or a status change, always
 * stamping the item type as File. Each method copies fields one to one, and the conversions differ
 * mainly in how share-link data is carried.
 */
using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Models;

namespace EvriLix.FileIndex.Internal.Extensions {
    /// <summary>
    ///     Contains extension methods used for <see cref="LockerTreeLeaf" />.
    /// </summary>
    internal static class LockerTreeLeafExtensions {
        /// <summary>
        /// Share-link data is split into three nullable fields; when the leaf has no share data,
        /// the null-conditional access makes all three null.
        /// </summary>
        public static LockerCacheItem ConvertToCacheItem(this LockerTreeLeaf treeLeaf) =>
            new LockerCacheItem {
                Type = IndexItemType.File,
                CloudId = treeLeaf.CloudId,
                RelativePath = treeLeaf.RelativePath,
                ThumbnailSet = treeLeaf.ThumbnailSet,
                Icon = treeLeaf.Icon,
                ModifiedDate = treeLeaf.ModifiedDate,
                SizeInBytes = treeLeaf.SizeInBytes,
                ShareViaLinkUrl = treeLeaf.ShareViaLinkData?.Url,
                ShareViaLinkSecurityCode = treeLeaf.ShareViaLinkData?.SecurityCode,
                ShareViaLinkExpiresOn = treeLeaf.ShareViaLinkData?.ExpiresOn,
                ParentLockerId = treeLeaf.ParentLockerId,
                ParentLockerName = treeLeaf.ParentLockerName,
                IsPlaceholder = treeLeaf.IsPlaceholder,
                Status = treeLeaf.Status
            };

        /// <summary>
        /// Share-link data stays one object here instead of being flattened, and SyncError is
        /// carried over along with the status.
        /// </summary>
        public static IndexFile ConvertToIndexFile(this LockerTreeLeaf treeLeaf) =>
            new IndexFile {
                ItemType = IndexItemType.File,
                CloudId = treeLeaf.CloudId,
                RelativePath = treeLeaf.RelativePath,
                Icon = treeLeaf.Icon,
                DateModified = treeLeaf.ModifiedDate,
                SizeInBytes = treeLeaf.SizeInBytes,
                ShareViaLinkData = treeLeaf.ShareViaLinkData,
                ParentLockerId = treeLeaf.ParentLockerId,
                ParentLockerName = treeLeaf.ParentLockerName,
                IsPlaceholder = treeLeaf.IsPlaceholder,
                Status = treeLeaf.Status,
                SyncError = treeLeaf.SyncError
            };


        /// <summary>
        /// The cloud id comes from the leaf, whereas folder nodes report Guid.Empty for the same
        /// record.
        /// </summary>
        public static FileStatusChange ExtractFileStatusChange(this LockerTreeLeaf treeLeaf) => new FileStatusChange {
            CloudId = treeLeaf.CloudId,
            RelativePath = treeLeaf.RelativePath,
            ItemType = IndexItemType.File,
            Status = treeLeaf.Status
        };
    }
}
