/*
 * Represents deleting one or more file-structure items through the IFileSystemOperation contract,
 * with the FileSystemOperation base class doing the actual run and keeping the shared state. The
 * safeDelete flag picks the operation type at construction. The destination is cleared, so
 * DestinationPath reads null for deletes. ExecuteAsync awaits the base run and stores its result,
 * and the overrides re-raise the base notifications as public events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Data.Enums;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FileSystem.Shared.Operations {
    public class FileDeleteOperation: FileSystemOperation, IFileSystemOperation {
        // Common IFileSystemOperation properties and events

        public Guid Id => OperationId;

        public FileSystemOperationType Type => Operation;

        public FileSystemOperationStatus Status => OperationStatus;

        /// <summary>
        /// Each read returns a fresh list copy, so editing it does not change the items the
        /// operation will process.
        /// </summary>
        public IList<FileStructureItem> Items => new List<FileStructureItem>(OperationItems);

        public string DestinationPath => Destination;

        /// <summary>
        /// Finished becomes true only once ExecuteAsync has assigned Result; a run that throws
        /// leaves it false.
        /// </summary>
        public bool Finished => Result != null;

        public FileSystemOperationResult Result { get; private set; }

        public event EventHandler<FileSystemOperationItem> ItemDiscovered;
        public event EventHandler<FileSystemOperationItem> ItemCompleted;

        public event EventHandler<IList<FileSystemOperationItem>> DiscoveryCompleted;
        public event EventHandler<FileSystemOperationResult> OperationCompleted;

        public IFileSystemOperationProgressHandler ProgressHandler {
            get => OperationProgressHandler;
            set => OperationProgressHandler = value;
        }

        public IFileSystemOperationCollisionResolver CollisionResolver {
            get => OperationCollisionResolver;
            set => OperationCollisionResolver = value;
        }

        // Private constructor

        private FileDeleteOperation(bool safeDelete, IMelranexLogger logger): base(safeDelete ? FileSystemOperationType.SafeDelete : FileSystemOperationType.Delete, logger) {
            // A delete has no target folder, so consumers of DestinationPath must handle null.
            Destination = null;
            // The status reports InProgress as soon as the object is built, before execution
            // starts.
            OperationStatus = FileSystemOperationStatus.InProgress;
        }

        // Internal constructors

        internal FileDeleteOperation(FileStructureItem item, bool safeDelete, IMelranexLogger logger) : this(safeDelete, logger) {
            OperationItems.Add(item);
        }

        internal FileDeleteOperation(IEnumerable<FileStructureItem> items, bool safeDelete, IMelranexLogger logger) : this(safeDelete, logger) {
            // An empty sequence is accepted and gives an operation with no items; a null sequence
            // throws from AddRange.
            OperationItems.AddRange(items);
        }

        // Implementation of IFileSystemOperation interface

        public async Task<FileSystemOperationResult> ExecuteAsync() {
            Result = await ExecuteOperationAsync();

            return Result;
        }

        // FileSystemOperation member overrides

        protected override void OnDiscoveredItem(FileSystemOperationItem fileOperationItem) {
            // The null-conditional call means an event with no subscribers is skipped silently.
            ItemDiscovered?.Invoke(this, fileOperationItem);
        }

        protected override void OnCompletedItem(FileSystemOperationItem fileOperationItem) {
            ItemCompleted?.Invoke(this, fileOperationItem);
        }

        protected override void OnDiscoveryCompleted(List<FileSystemOperationItem> discoveredItems) {
            DiscoveryCompleted?.Invoke(this, discoveredItems);
        }

        protected override void OnOperationCompleted(FileSystemOperationResult result) {
            OperationCompleted?.Invoke(this, result);
        }
    }
}
