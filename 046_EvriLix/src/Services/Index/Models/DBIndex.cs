/*
 * Describes one indexed file: its parent path and name, its size both as a byte count and as a
 * string, an icon with a flag for whether a thumbnail is set, an optional modified date, a cloud
 * id, and link-sharing data.
 */
using System;
using EvriLix.Data.Models;

namespace EvriLix.Services.Index.Models {
    public class DBIndex {
        public int Id { get; set; }

        public string ParentPath { get; set; }

        public string FileName { get; set; }

        public long SizeInBytes { get; set; }

        public string ItemSize { get; set; }

        public byte[] Icon { get; set; }

        public bool ThumbnailSet { get; set; }

        /// <summary>
        /// Null when no modified date is known.
        /// </summary>
        public DateTime? ModifiedDate { get; set; }

        public string CloudId { get; set; }

        public ShareFileViaLinkData ShareViaLinkData { get; set; }
    }
}
