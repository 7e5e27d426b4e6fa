using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FileSystem.Shared.Operations {
    /// <summary>
    /// Stands for a locker's cloud sync while it runs, so the manager counts the locker as busy. It
    /// moves no files itself: the sync runs elsewhere, and Complete ends the operation.
    /// </summary>
    public class FileCloudOperation: FileSystemOperation, IFileSystemOperation, IFileCloudOperation {
        public Guid Id => OperationId;

        public FileSystemOperationType Type => Operation;

        public FileSystemOperationStatus Status => OperationStatus;

        public IList<FileStructureItem> Items => new List<FileStructureItem>(OperationItems);

        public string DestinationPath => Destination;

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

        internal FileCloudOperation(ILockerContainer lockerContainer, IMelranexLogger logger): base(FileSystemOperationType.Cloud, logger) {
            Destination = lockerContainer.Path;
            OperationItems.Add(new Folder(lockerContainer.Path));
            OperationStatus = FileSystemOperationStatus.InProgress;
        }

        /// <summary>
        /// The sync runs outside; the operation only ends when Complete is called.
        /// </summary>
        public Task<FileSystemOperationResult> ExecuteAsync() => Task.FromResult(Result);

        public Task Complete() {
            OperationStatus = FileSystemOperationStatus.Completed;
            Result = new FileSystemOperationResult(OperationId) { Status = OperationStatus };
            OnOperationCompleted(Result);
            return Task.CompletedTask;
        }

        protected override void OnDiscoveredItem(FileSystemOperationItem fileOperationItem) {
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
