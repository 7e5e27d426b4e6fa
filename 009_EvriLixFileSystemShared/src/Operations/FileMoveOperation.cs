/*
 * Represents moving one or more file-structure items into a destination folder through the
 * IFileSystemOperation contract, on top of the FileSystemOperation base class, which runs the work
 * and holds the shared state. The caller's MoveOperationType is turned into a
 * FileSystemOperationType by a static mapper, whose result goes straight to the base constructor.
 * The destination path and the InProgress status are then set. ExecuteAsync awaits the base run
 * and records its result, and the overrides re-raise the base notifications as public events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Data.Enums;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FileSystem.Shared.Operations {
    public class FileMoveOperation: FileSystemOperation, IFileSystemOperation {
        // Common IFileSystemOperation properties and events

        public Guid Id => OperationId;

        public FileSystemOperationType Type => Operation;

        public FileSystemOperationStatus Status => OperationStatus;

        /// <summary>
        /// A copy is returned on every access, so the caller's list and OperationItems stay
        /// independent.
        /// </summary>
        public IList<FileStructureItem> Items => new List<FileStructureItem>(OperationItems);

        public string DestinationPath => Destination;

        /// <summary>
        /// This turns true only after ExecuteAsync has stored the awaited result; an exception
        /// during the run leaves Result null.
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

        private FileMoveOperation(Folder destinationFolder, MoveOperationType moveOperationType, IMelranexLogger logger): base(MapToFileSystemOperationType(moveOperationType), logger) {
            // A null destinationFolder throws here when its Path is read.
            Destination = destinationFolder.Path;
            // Status is InProgress from construction on, even though nothing has executed yet.
            OperationStatus = FileSystemOperationStatus.InProgress;
        }

        // Internal constructors

        internal FileMoveOperation(FileStructureItem item, Folder destinationFolder, MoveOperationType moveOperationType, IMelranexLogger logger) : this(destinationFolder, moveOperationType, logger) {
            OperationItems.Add(item);
        }

        internal FileMoveOperation(IEnumerable<FileStructureItem> items, Folder destinationFolder, MoveOperationType moveOperationType, IMelranexLogger logger) : this(destinationFolder, moveOperationType, logger) {
            OperationItems.AddRange(items);
        }

        // Implementation of IFileSystemOperation interface

        public async Task<FileSystemOperationResult> ExecuteAsync() {
            // Result is assigned only when the base run completes without throwing.
            Result = await ExecuteOperationAsync();

            return Result;
        }

        // FileSystemOperation member overrides

        protected override void OnDiscoveredItem(FileSystemOperationItem fileOperationItem) {
            // Raising through the null-conditional operator tolerates having no subscribers.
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

        /// <summary>
        /// The mapper is static because it is called in the constructor initializer, where no
        /// instance members are available yet.
        /// </summary>
        private static FileSystemOperationType MapToFileSystemOperationType(MoveOperationType moveOperationType) {
            switch (moveOperationType) {
                // CopyAndSafeDelete maps to Move, and MoveWithoutSafeDelete maps to
                // MoveAndOverwrite.
                case MoveOperationType.CopyAndSafeDelete:
                    return FileSystemOperationType.Move;
                case MoveOperationType.MoveWithoutSafeDelete:
                    return FileSystemOperationType.MoveAndOverwrite;
                default:
                    // Any other value, including an undefined enum cast, throws
                    // ArgumentOutOfRangeException carrying the bad value.
                    throw new ArgumentOutOfRangeException(nameof(moveOperationType), moveOperationType, null);
            }
        }
    }
}
