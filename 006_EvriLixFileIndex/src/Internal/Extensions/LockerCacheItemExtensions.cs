using EvriLix.Core.Extensions;
using EvriLix.Data.Models;
using EvriLix.FileIndex.Models;

namespace EvriLix.FileIndex.Internal.Extensions {
    /// <summary>
    ///     Contains extension methods used for <see cref="LockerCacheItem" />.
    /// </summary>
    internal static class LockerCacheItemExtensions {
        /// <summary>
        ///     Creates a <see cref="LockerTreeLeaf" /> object based on values from the <see cref="LockerCacheItem" />.
        /// </summary>
        /// <param name="cacheItem">The <see cref="LockerCacheItem" /> instance to use when creating the tree leaf.</param>
        /// <param name="nodeName">The name of the tree leaf to be created from the values of the specified cache item.</param>
        /// <returns>
        ///     A newly created <see cref="LockerTreeLeaf" /> instance, containing values from the
        ///     <see cref="LockerCacheItem" />.
        /// </returns>
        public static LockerTreeLeaf ConvertToTreeLeaf(this LockerCacheItem cacheItem, string nodeName) {
            // Link data is rebuilt only when expiry, URL and security code are all present;
            // otherwise the leaf has none.
            ShareFileViaLinkData shareViaLinkData = null;

            if (cacheItem.ShareViaLinkExpiresOn.HasValue &&
                !string.IsNullOrEmpty(cacheItem.ShareViaLinkUrl) &&
                !string.IsNullOrEmpty(cacheItem.ShareViaLinkSecurityCode)) {
                shareViaLinkData = new ShareFileViaLinkData {
                    Url = cacheItem.ShareViaLinkUrl,
                    SecurityCode = cacheItem.ShareViaLinkSecurityCode,
                    ExpiresOn = cacheItem.ShareViaLinkExpiresOn.Value
                };
            }

            // The leaf's path goes through FixPathSeparators, while the cache item keeps its
            // stored form.
            return new LockerTreeLeaf {
                CloudId = cacheItem.CloudId,
                Name = nodeName,
                RelativePath = cacheItem.RelativePath.FixPathSeparators(),
                ThumbnailSet = cacheItem.ThumbnailSet,
                Icon = cacheItem.Icon,
                ModifiedDate = cacheItem.ModifiedDate,
                SizeInBytes = cacheItem.SizeInBytes,
                ShareViaLinkData = shareViaLinkData,
                ParentLockerId = cacheItem.ParentLockerId,
                ParentLockerName = cacheItem.ParentLockerName,
                IsPlaceholder = cacheItem.IsPlaceholder,
                Status = cacheItem.Status,
                SyncError = cacheItem.SyncError
            };
        }

        /// <summary>
        ///     Creates a <see cref="LockerTreeNode" /> object based on values from the <see cref="LockerCacheItem" />.
        /// </summary>
        /// <param name="cacheItem">The <see cref="LockerCacheItem" /> instance to use when creating the tree node.</param>
        /// <param name="nodeName">The name of the tree node to be created from the values of the specified cache item.</param>
        /// <returns>
        ///     A newly created <see cref="LockerTreeNode" /> instance, containing values from the
        ///     <see cref="LockerCacheItem" />.
        /// </returns>
        public static LockerTreeNode ConvertToTreeNode(this LockerCacheItem cacheItem, string nodeName)
            => new LockerTreeNode {
                Name = nodeName,
                RelativePath = cacheItem.RelativePath.FixPathSeparators(),
                ModifiedDate = cacheItem.ModifiedDate,
                SizeInBytes = cacheItem.SizeInBytes,
                ParentLockerId = cacheItem.ParentLockerId,
                ParentLockerName = cacheItem.ParentLockerName,
                IsPlaceholder = cacheItem.IsPlaceholder,
                Status = cacheItem.Status,
                SyncError = cacheItem.SyncError
            };
    }
}
