/*
 * Plain data record of an indexed item's stored metadata, keyed by an integer Id, with the size
 * kept both as a byte count and as text.
 */
using System;

namespace EvriLix.FileIndex.Metadata.Models
{
    public class DBIndex
    {
        public int Id { get; set; }
        public string ParentPath { get; set; }
        public string FileName { get; set; }
        public long SizeInBytes { get; set; }
        public string ItemSize { get; set; }
        public byte[] Icon { get; set; }
        public bool ThumbnailSet { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string CloudId { get; set; }
    }
}
