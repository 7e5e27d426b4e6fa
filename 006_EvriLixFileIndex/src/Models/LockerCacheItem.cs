/*
 * Flat protobuf record that holds the fields of a locker tree item together with its leaf data,
 * with Type telling a file from a directory.
 */
using System;
using EvriLix.Data.Enums;
using EvriLix.Data.FileIndex;
using ProtoBuf;

namespace EvriLix.FileIndex.Models
{
    [ProtoContract]
    public class LockerCacheItem
    {
        /// <summary>
        /// ProtoMember numbers identify the fields on the wire, so changing or reusing a number
        /// breaks reading cache data written with the old numbering.
        /// </summary>
        [ProtoMember(1)]
        public IndexItemType Type { get; set; }

        [ProtoMember(2)]
        public Guid CloudId { get; set; }

        [ProtoMember(3)]
        public string RelativePath { get; set; }

        [ProtoMember(4)]
        public long SizeInBytes { get; set; }

        [ProtoMember(5)]
        public byte[] Icon { get; set; }

        [ProtoMember(6)]
        public bool ThumbnailSet { get; set; }

        [ProtoMember(7)]
        public DateTime? ModifiedDate { get; set; }

        [ProtoMember(8)]
        public string ShareViaLinkUrl { get; set; }

        [ProtoMember(9)]
        public string ShareViaLinkSecurityCode { get; set; }

        [ProtoMember(10)]
        public DateTime? ShareViaLinkExpiresOn { get; set; }

        [ProtoMember(11)]
        public Guid ParentLockerId { get; set; }

        [ProtoMember(12)]
        public string ParentLockerName { get; set; }

        [ProtoMember(13)]
        public bool IsPlaceholder { get; set; }
        
        [ProtoMember(14)]
        public FileStatus Status { get; set; }

        [ProtoMember(15)]
        public string SyncError { get; set; }
    }
}
