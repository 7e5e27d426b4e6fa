/*
 * Tree leaf that adds a cloud Id, an icon, a thumbnail flag and share-link data to the common item
 * fields.
 */
using System;
using EvriLix.Data.Models;

namespace EvriLix.FileIndex.Models
{
    public class LockerTreeLeaf : LockerTreeItem
    {
        public override LockerTreeItemType Type => LockerTreeItemType.Leaf;
        public Guid CloudId { get; set; }
        public byte[] Icon { get; set; }
        public bool ThumbnailSet { get; set; }
        public ShareFileViaLinkData ShareViaLinkData { get; set; }
    }
}
