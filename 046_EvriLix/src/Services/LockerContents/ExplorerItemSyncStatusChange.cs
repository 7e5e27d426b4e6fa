/*
 * Describes a change to one item's sync status, identified by cloud id and path.
 */
using EvriLix.Data.Enums;
using System;

namespace EvriLix.Services.LockerContents {
    public class ExplorerItemSyncStatusChange {
        public Guid CloudId { get; set; } = Guid.Empty;
        public string Path {get; set; } = string.Empty;
        /// <summary>
        /// Defaults to IndexingComplete when no status is set.
        /// </summary>
        public FileStatus Status { get; set; } = FileStatus.IndexingComplete;
    }
}
