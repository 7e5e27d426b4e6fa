/*
 * Exposes a copy of one or more file-structure items into a destination folder through the
 * IFileSystemOperation contract, while the FileSystemOperation base class holds the shared state:
 * the id, the type, the status, the item list and the destination. The constructors fill that
 * state before anything runs. ExecuteAsync then awaits the base run and keeps its result. The
 * protected overrides turn the base class's notifications into the public events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Data.Enums;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FileSystem.Shared.Operations {
    public class FileCopyOperation: FileSystemOperation, IFileSystemOperation {
        // Common IFileSystemOperation properties and events

        public Guid Id => OperationId;

        public FileSystemOperationType Type => Operation;

        public FileSystemOperationStatus Status => OperationStatus;

        /// <summary>
        /// A new list is built on every read, so adding to or removing from it leaves
        /// OperationItems untouched, though the item objects themselves are shared.
        /// </summary>
        public IList<FileStructureItem> Items => new List<FileStructureItem>(OperationItems);

        public string DestinationPath => Destination;

        /// <summary>
        /// This stays false until ExecuteAsync has stored a result, and it stays false if the run
        /// throws, because Result is then never assigned.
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

        private FileCopyOperation(Folder destinationFolder, IMelranexLogger logger): base(FileSystemOperationType.Copy, logger) {
            // destinationFolder is dereferenced here, so a null folder throws before the operation
            // exists.
            Destination = destinationFolder.Path;
            // Status already reads InProgress right after construction, before ExecuteAsync is
            // ever called.
            OperationStatus = FileSystemOperationStatus.InProgress;
        }

        // Internal constructors

        internal FileCopyOperation(FileStructureItem item, Folder destinationFolder, IMelranexLogger logger) : this(destinationFolder, logger) {
            OperationItems.Add(item);
        }

        internal FileCopyOperation(IEnumerable<FileStructureItem> items, Folder destinationFolder, IMelranexLogger logger) : this(destinationFolder, logger) {
            OperationItems.AddRange(items);
        }

        // Implementation of IFileSystemOperation interface

        public async Task<FileSystemOperationResult> ExecuteAsync() {
            // Result is set only after the await completes, which is what flips Finished to true.
            Result = await ExecuteOperationAsync();

            return Result;
        }

        // FileSystemOperation member overrides

        protected override void OnDiscoveredItem(FileSystemOperationItem fileOperationItem) {
            // The null-conditional call skips raising the event when nothing has subscribed.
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
