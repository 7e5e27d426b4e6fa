/*
 * One entry of the file index. It holds the owning locker, relative path, item type, sync status
 * and error, size, modified date, icon bytes, thumbnail flag and share-link data, plus a cached
 * file name.
 */
using System;
using Newtonsoft.Json;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace EvriLix.Data.FileIndex
{
    public class IndexFile
    {
        public Guid CloudId { get; set; } = Guid.Empty;
        public Guid ParentLockerId { get; set; } = Guid.Empty;
        public string ParentLockerName { get; set; }
        public bool IsPlaceholder { get; set; }
        public string RelativePath
        {
            get => _relativePath;
            // Clearing the cached name makes NameWithExtension recompute from the new path on its
            // next read.
            set
            {
                _relativePath = value;
                _nameWithExtension = null;
            }
        }

        public IndexItemType ItemType { get; set; }
        public FileStatus Status { get; set; } = FileStatus.NoStatus;
        public string SyncError { get; set; }
        public long SizeInBytes { get; set; }
        public DateTime? DateModified { get; set; }
        /// <summary>
        /// Starts as an empty array, not null.
        /// </summary>
        public byte[] Icon { get; set; } = Array.Empty<byte>();

        public bool IsThumbnailSet { get; set; }
        public ShareFileViaLinkData ShareViaLinkData { get; set; }

        /// <summary>
        /// Excluded from JSON because it is derived from RelativePath. On the first read after a
        /// path change it takes the part after the last separator and caches it; for example
        /// "docs\a.txt" gives "a.txt".
        /// </summary>
        [JsonIgnore]
        public string NameWithExtension => _nameWithExtension ?? (_nameWithExtension = Path.GetFileName(_relativePath));

        private string _relativePath = string.Empty;
        private string _nameWithExtension = string.Empty;
    }
}
