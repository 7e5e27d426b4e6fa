using System;
using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Models;

namespace EvriLix.FileIndex.Internal.Extensions {
    /// <summary>
    ///     Contains extension methods used for <see cref="IndexFile" />.
    /// </summary>
    internal static class IndexFileExtensions {
        /// <summary>
        ///     Creates a <see cref="LockerCacheItem" /> object based on values from the <see cref="IndexFile" />.
        /// </summary>
        /// <param name="indexFile">The <see cref="IndexFile" /> instance to use when creating the cache item.</param>
        /// <returns>
        ///     A newly created <see cref="LockerCacheItem" /> instance, containing values from the
        ///     <see cref="IndexFile" />
        /// </returns>
        public static LockerCacheItem ConvertToCacheItem(this IndexFile indexFile)
            => new LockerCacheItem {
                Type = indexFile.ItemType,
                CloudId = indexFile.CloudId,
                RelativePath = indexFile.RelativePath,
                ModifiedDate = indexFile.DateModified,
                SizeInBytes = indexFile.SizeInBytes,
                Icon = indexFile.Icon,
                ThumbnailSet = indexFile.IsThumbnailSet,
                ShareViaLinkUrl = indexFile.ShareViaLinkData?.Url,
                ShareViaLinkSecurityCode = indexFile.ShareViaLinkData?.SecurityCode,
                ShareViaLinkExpiresOn = indexFile.ShareViaLinkData?.ExpiresOn,
                ParentLockerId = indexFile.ParentLockerId,
                ParentLockerName = indexFile.ParentLockerName,
                IsPlaceholder = indexFile.IsPlaceholder,
                Status = indexFile.Status,
                SyncError = indexFile.SyncError
            };

        /// <summary>
        /// Carries only identity, type and status for status updates.
        /// </summary>
        public static FileStatusChange ExtractFileStatusChange(this IndexFile indexFile) =>
            new FileStatusChange {
                CloudId = indexFile.CloudId,
                RelativePath = indexFile.RelativePath,
                ItemType = indexFile.ItemType,
                Status = indexFile.Status
            };
    }
}
