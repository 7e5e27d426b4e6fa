/*
 * Holds the outcome of a file-system operation in plain settable properties: its id, success flag,
 * status, the discovered and completed items with their byte totals, and any exception. It also
 * defines a small holder that pairs a conflicting folder item with a list for its contents.
 */
using System;
using System.Collections.Generic;
using EvriLix.Data.Enums;
using EvriLix.FileSystem.Shared.Structure;

namespace EvriLix.FileSystem.Shared.Operations {
    public class FileSystemOperationResult {
        /// <summary>
        /// The parameterless constructor chains to Guid.Empty and success true, so a default result
        /// reads as successful.
        /// </summary>
        public FileSystemOperationResult() : this(Guid.Empty) { }

        public FileSystemOperationResult(Guid id) : this(id, true) { }

        public FileSystemOperationResult(Guid id, bool success) {
            OperationId = id;
            Success = success;
        }

        public Guid OperationId { get; set; }
        public bool Success { get; set; }
        public FileSystemOperationStatus Status { get; set; }
        /// <summary>
        /// The item lists default to null, the byte counts to zero and Status to the enum's
        /// default, because no constructor sets them.
        /// </summary>
        public IList<FileSystemOperationItem> DiscoveredItems { get; set; }
        public ulong DiscoveredBytes { get; set; }
        public IList<FileSystemOperationItem> CompletedItems { get; set; }
        public ulong CompletedBytes { get; set; }
        public Exception Exception { get; set; }
    }

    public class FolderConflictItem {
        public FolderConflictItem(FileSystemOperationItem item) {
            Item = item;

            // Contents starts as an empty list rather than null, so callers can add to it right
            // away.
            Contents = new List<FileSystemOperationItem>();
        }

        public List<FileSystemOperationItem> Contents { get; set; }
        public FileSystemOperationItem Item { get; set; }
    }
}
