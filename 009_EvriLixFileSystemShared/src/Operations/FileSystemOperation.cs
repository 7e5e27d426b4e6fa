/*
 * Runs a file system job (copy, move, server-side move, delete, permanent delete, create or
 * rename) in two phases: a recursive discovery that turns the input items into a queue of per-item
 * steps plus a separate list of discovered items for reporting, then an execution loop that drains
 * that queue. Discovery walks each directory depth-first. It queues a folder-creation step before
 * the folder's files and subfolders and a folder-deletion step after them, so a folder exists
 * before anything lands in it and is removed only once emptied. Execution checks each dequeued
 * step for a destination clash. Clashing steps are parked in folder or file conflict queues,
 * decided through the collision resolver (or auto-renamed when there is none), and queued again.
 * Status changes, progress, discovered items and completed items go to the progress handler and to
 * abstract hooks, and ExecuteOperationAsync turns cancellation and errors into a
 * FileSystemOperationResult.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Alphaleonis.Win32.Filesystem;
using EvriLix.Core.Extensions;
using EvriLix.Core.Helpers;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models;
using EvriLix.Data.Models.CollisionResolver;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using ZetaLongPaths;
using SystemIO = EvriLix.SystemBase.IO;
using File = EvriLix.FileSystem.Shared.Structure.File;
using Folder = EvriLix.FileSystem.Shared.Structure.Folder;

namespace EvriLix.FileSystem.Shared.Operations
{
    /// <summary>
    /// Base for concrete jobs: this class's own code never assigns Destination, OperationItems,
    /// OperationProgressHandler or OperationCollisionResolver, and ExecuteOperation reads them as
    /// they stand when it runs; the four abstract On* hooks fire after the handler has been told
    /// the same event.
    /// </summary>
    public abstract class FileSystemOperation
    {
        /// <summary>
        /// Size charged to every queued folder step, so creating or deleting a folder still
        /// advances the processed byte total by one; discovered folder records count zero, so
        /// _totalDiscoveredSize holds file bytes only.
        /// </summary>
        private const ulong FOLDER_SIZE_FOR_PROGRESS = 1;

        protected readonly FileSystemOperationType                    Operation;
        protected readonly Guid                                       OperationId;
        protected          IFileSystemOperationProgressHandler        OperationProgressHandler;
        protected          IFileSystemOperationCollisionResolver      OperationCollisionResolver;
        /// <summary>
        /// The handler is told the old and new status before the new value is stored, and assigning
        /// the same value again still raises a notification; the constructor's assignment to None
        /// happens while the handler is still null, so nothing is sent then.
        /// </summary>
        protected          FileSystemOperationStatus                  OperationStatus
        {
            get => _operationStatus;
            set
            {
                OperationProgressHandler?.OperationStatusChanged(OperationId, _operationStatus, value);
                _operationStatus = value;
            }
        }
        protected          string                                     Destination;
        /// <summary>
        /// The execution loops read this to know whether more steps can still arrive, so it must be
        /// assigned before ExecuteQueue runs.
        /// </summary>
        protected          Task                                       DiscoveryTask;
        protected          Task                                       ExecutionTask;
        
        /// <summary>
        /// One token for the whole job: the progress callback cancels it when the handler asks to,
        /// and discovery, the queue waits and each processing step check it.
        /// </summary>
        protected readonly CancellationTokenSource                    CTS                     = new CancellationTokenSource();
        protected readonly List<FileStructureItem>                    OperationItems          = new List<FileStructureItem>();
        /// <summary>
        /// Steps waiting to run; discovery fills it, and conflict resolution puts decided steps
        /// back into it.
        /// </summary>
        protected readonly ConcurrentQueue<FileSystemOperationItem>   OperationsQueue         = new ConcurrentQueue<FileSystemOperationItem>();
        /// <summary>
        /// Drained only after the main and folder-conflict loops have settled, so file decisions
        /// come last.
        /// </summary>
        protected readonly ConcurrentQueue<FileSystemOperationItem>   FileConflictQueue       = new ConcurrentQueue<FileSystemOperationItem>();
        /// <summary>
        /// Each entry gathers the later steps that fall inside its folder, so a whole folder is
        /// decided at once.
        /// </summary>
        protected readonly ConcurrentQueue<FolderConflictItem>        FolderConflictQueue     = new ConcurrentQueue<FolderConflictItem>();
        
        /// <summary>
        /// Reporting records that are separate FileSystemOperationItem instances from the queued
        /// steps, with folders at size 0; these are sent to the handler and copied into the result.
        /// </summary>
        protected readonly List<FileSystemOperationItem>              DiscoveredItems         = new List<FileSystemOperationItem>();
        protected readonly List<FileSystemOperationItem>              CompletedItems          = new List<FileSystemOperationItem>();
        private            FileSystemOperationStatus                  _operationStatus;
        private readonly   IMelranexLogger                                _logger;
        /// <summary>
        /// Sum of Size over every processed queued step, files at their byte size and folders at 1;
        /// it is the base that each progress callback adds its own bytes to.
        /// </summary>
        private            ulong                                      _totalProcessedSize    = 0;
        private            ulong                                      _totalDiscoveredSize   = 0;
        private            int                                        _totalDiscoveredFiles  = 0;
        /// <summary>
        /// A decision is cached only when the resolver returns RememberSelection; once cached, the
        /// resolver is no longer asked at that level for the rest of the job.
        /// </summary>
        private            FileSystemOperationCollisionDecision       _operationCollisionResolveDecision = null;
        private            FileSystemOperationCollisionDecision       _fileCollisionResolveDecision      = null;
        private            FileSystemOperationCollisionDecision       _folderCollisionResolveDecision    = null;

        internal FileSystemOperation(FileSystemOperationType operation, IMelranexLogger logger)
        {
            _logger               = logger;
            
            OperationId           = Guid.NewGuid();
            Operation             = operation;
            OperationStatus       = FileSystemOperationStatus.None;
        }

        /// <summary>
        /// Discovers each input in order, awaiting each one before the next, then runs the subclass
        /// hook and finally hands the handler only the file records with their path and discovered
        /// size; folder records are left out of that list.
        /// </summary>
        internal async Task DiscoverItemsAsync(IList<FileStructureItem> inputItems, string destinationPath)
        {
            _logger.Info($"Running discovery for file operation: id `{OperationId}`, type `{Operation}`.");
            
            foreach (FileStructureItem inputItem in inputItems)
            {
                await DiscoverItemsAsync(inputItem, destinationPath);
            }
            
            _logger.Info($"Completed discovery for file operation: id `{OperationId}`, type `{Operation}`, discovered `{DiscoveredItems.Count}` item(s).");
            
            OnDiscoveryCompleted(DiscoveredItems);
            
            FileOperationDiscoveredFile[] discoveredItems = DiscoveredItems
                .Where(x => x.Item is File)
                .Select(x => new FileOperationDiscoveredFile(x.Item.Path, x.Size))
                .ToArray();
            await OperationProgressHandler.DiscoveryCompleted(OperationId, discoveredItems);
        }
        
        protected abstract void OnDiscoveredItem(FileSystemOperationItem fileOperationItem);
        
        protected abstract void OnCompletedItem(FileSystemOperationItem fileOperationItem);
        
        protected abstract void OnDiscoveryCompleted(List<FileSystemOperationItem> discoveredItems);

        protected abstract void OnOperationCompleted(FileSystemOperationResult result);
        
        /// <summary>
        /// A non-container becomes a single file step; anything else is treated as a directory on
        /// disk and walked recursively.
        /// </summary>
        private async Task DiscoverItemsAsync(FileStructureItem inputItem, string destinationPath)
        {
            if (!inputItem.IsContainer)
            {
                // Inputs that are not already File instances are rebuilt from their path.
                var file = inputItem as File ?? new File(inputItem.Path, null);
                AddFileToQueue(file, destinationPath, Operation);
                return;
            }
            
            var dirInfo = new ZetaLongPaths.ZlpDirectoryInfo(inputItem.Path);
            await DiscoverItemsInDirectory(dirInfo, destinationPath);
        }

        /// <summary>
        /// Depth-first walk that queues this folder's CREATING step, records it, queues its files,
        /// recurses into each subfolder and finally queues its DELETING step when the job type
        /// calls for one.
        /// </summary>
        private async Task DiscoverItemsInDirectory(ZetaLongPaths.ZlpDirectoryInfo dirInfo, string destinationPath)
        {
            // Checked once per directory, so a cancel during discovery surfaces at the next folder
            // or at the next queued step.
            if (CTS.Token.IsCancellationRequested) throw new OperationCanceledException();
            
            // For copy-like jobs this queues the folder's CREATING step and returns it; for the
            // other job types it returns null.
            var fileSystemOperationItem = PreProcessDirectory(dirInfo, destinationPath);
            // Children go under the CREATING step's destination, so if that step was renamed
            // because source and destination coincide, everything below follows the new name; an
            // empty destination stays empty all the way down.
            var newPath                 = GetNextDestinationPath(fileSystemOperationItem, dirInfo, destinationPath);
                
            // The folder is recorded with the job's own type, not CREATING, and at size 0.
            AddDiscoveredItem(new Folder(dirInfo.FullName, null), newPath, Operation);
                
            // Files of this folder are queued before any subfolder is entered.
            await DiscoverFilesInDirectory(dirInfo, newPath);

            foreach (var directoryInfo in dirInfo.GetDirectories(SearchOption.TopDirectoryOnly))
            {
                await DiscoverItemsInDirectory(directoryInfo, newPath);
            }
                
            // Queued last so the folder's DELETING step follows every step for its contents; for a
            // move of A containing B the queue reads: create A, A's files, create B, B's files,
            // delete B, delete A.
            PostProcessDirectory(dirInfo);
        }

        /// <summary>
        /// Only direct children are listed; subfolders are handled by the caller's loop.
        /// </summary>
        private async Task DiscoverFilesInDirectory(ZetaLongPaths.ZlpDirectoryInfo dirInfo, string destinationPath)
        {
            var files = dirInfo.GetFiles(SearchOption.TopDirectoryOnly);
            
            // Runs on the thread pool but is awaited, so files are still queued one folder at a
            // time in walk order.
            await Task.Run(() => AddFilesToQueue(files, destinationPath, Operation));
        }

        private void AddFilesToQueue(IEnumerable<ZetaLongPaths.ZlpFileInfo> files, string destinationPath, FileSystemOperationType operation)
        {
            foreach (var fileInfo in files)
            {
                AddFileToQueue(new File(fileInfo.FullName, null), destinationPath, operation);
            }
        }

        /// <summary>
        /// Each file yields two items with the same destination: one queued step and one discovered
        /// record.
        /// </summary>
        private void AddFileToQueue(File file, string destinationPath, FileSystemOperationType operation)
        {
            var path = GetNextDestinationPath(file, destinationPath);
            
            AddItemToQueue(file, path, operation);
            AddDiscoveredItem(file, path, operation);
        }
        
        /// <summary>
        /// Folder steps get FOLDER_SIZE_FOR_PROGRESS and files their on-disk size. The
        /// same-destination rename happens before enqueueing so the step already carries its final
        /// name, and cancellation is checked last so a cancelled discovery enqueues nothing more.
        /// </summary>
        private FileSystemOperationItem AddItemToQueue(FileStructureItem item, string destinationPath, FileSystemOperationType operation)
        {
            var fileSystemOperationItem = new FileSystemOperationItem(item, destinationPath, operation, 
                (ulong) (item is File ? (long) FileSystemManagerHelper.GetFileSize(item.Path, false) : (long) FOLDER_SIZE_FOR_PROGRESS));
            ResolveSameDestinationCopy(fileSystemOperationItem);

            if (CTS.Token.IsCancellationRequested) throw new OperationCanceledException();
            OperationsQueue.Enqueue(fileSystemOperationItem);

            return fileSystemOperationItem;
        }
        
        /// <summary>
        /// Existing files count their size; folders and files that do not exist count 0. This total
        /// later feeds the free-space check and the progress denominator.
        /// </summary>
        private void AddDiscoveredItem(FileStructureItem item, string destinationPath, FileSystemOperationType operation)
        {
            var size = (ulong) (item is File && EvriLix.SystemBase.IO.FileExists(item.Path) ? (long) FileSystemManagerHelper.GetFileSize(item.Path, false) : 0L);
            var fileSystemOperationItem = new FileSystemOperationItem(item, destinationPath, operation, size);
            ResolveSameDestinationCopy(fileSystemOperationItem);
            
            _totalDiscoveredSize += size;
            AddDiscoveredItem(fileSystemOperationItem);
        }

        /// <summary>
        /// A step whose source equals its destination, such as copying a folder into its own
        /// parent, gets a unique destination name at once instead of surfacing later as a conflict.
        /// </summary>
        private static void ResolveSameDestinationCopy(FileSystemOperationItem fileSystemOperationItem)
        {
            if (fileSystemOperationItem.SourceEqualsDestinationPath())
            {
                fileSystemOperationItem.ResolveUniqueName();
            }
        }

        /// <summary>
        /// Protected so subclasses can record items themselves; order is list, then handler, then
        /// hook.
        /// </summary>
        protected void AddDiscoveredItem(FileSystemOperationItem fileOperationItem)
        {
            DiscoveredItems.Add(fileOperationItem);
            OperationProgressHandler?.ItemDiscovered(OperationId, fileOperationItem);
            OnDiscoveredItem(fileOperationItem);
        }
        
        /// <summary>
        /// Called only after a step succeeded: COPYING and the move types once the helper returns,
        /// the others only when their helper returns true.
        /// </summary>
        protected void AddCompletedItem(FileSystemOperationItem fileOperationItem)
        {
            CompletedItems.Add(fileOperationItem);
            OperationProgressHandler?.ItemCompleted(OperationId, fileOperationItem);
            OnCompletedItem(fileOperationItem);
        }
        
        /// <summary>
        /// Routes a clashing step. If a folder conflict is already queued for D:\out\Docs, a later
        /// step targeting D:\out\Docs\a.txt joins that folder's Contents and is decided with it, as
        /// does a deleting step whose source lies inside that folder's source. Otherwise a folder
        /// starts a new folder conflict and a file goes to the file queue.
        /// </summary>
        private void AddToCorrespondingConflictQueue(FileSystemOperationItem fileSystemOperationItem)
        {
            FolderConflictItem folderConflict = FolderConflictQueue.FirstOrDefault(fc =>
                fileSystemOperationItem.DestinationPath.IsInFolder(fc.Item.DestinationPath) ||
                (fileSystemOperationItem.Operation == FileSystemOperationType.DELETING &&
                 fileSystemOperationItem.Item.Path.IsInFolder(fc.Item.Item.Path)));

            if (folderConflict != null)
            {
                folderConflict.Contents.Add(fileSystemOperationItem);
                return;
            }

            if (fileSystemOperationItem.Item.IsContainer)
            {
                FolderConflictQueue.Enqueue(new FolderConflictItem(fileSystemOperationItem));
                return;
            }

            FileConflictQueue.Enqueue(fileSystemOperationItem);
        }
        
        /// <summary>
        /// Steps already marked resolved by Replace or KeepBoth run without rechecking; any other
        /// step clashes when a file or directory exists at its destination, or when it depends on
        /// an undecided folder conflict.
        /// </summary>
        private bool HasConflict(FileSystemOperationItem fileOperationItem)
        {
            if (fileOperationItem.Resolved) return false;
            
            return SystemIO.FileExists(fileOperationItem.DestinationPath) ||
                   SystemIO.DirectoryExists(fileOperationItem.DestinationPath) ||
                   OperationDependsOnOtherOperationsWithConflicts(fileOperationItem);
        }
        
        /// <summary>
        /// True when the destination is under a folder whose conflict is still queued, or when a
        /// delete step's source is under such a folder's source, so these steps wait for the folder
        /// decision instead of running ahead.
        /// </summary>
        private bool OperationDependsOnOtherOperationsWithConflicts(FileSystemOperationItem fileOperationItem)
        {
            if (fileOperationItem.DestinationPath != null &&
                FolderConflictQueue.Any(x => fileOperationItem.DestinationPath.IsInFolder(x.Item.DestinationPath)))
            {
                return true;
            }
            if (fileOperationItem.Operation == FileSystemOperationType.DELETING &&
                FolderConflictQueue.Any(x => fileOperationItem.Item.Path.IsInFolder(x.Item.Item.Path)))
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// The operation-wide question, asked first for every conflict; a remembered answer skips
        /// the resolver entirely.
        /// </summary>
        private async Task<FileSystemOperationCollisionDecision> TryResolveOperationCollision(FileConflictData fileConflictData)
        {
            if (_operationCollisionResolveDecision != null) return _operationCollisionResolveDecision;
            
            var result = await OperationCollisionResolver.ResolveOperation(fileConflictData);
            if (result.RememberSelection)
            {
                _operationCollisionResolveDecision = result;
            }
            return result;
        }

        /// <summary>
        /// Asked only when the operation-wide answer is Manual; it is cached apart from the file
        /// decision.
        /// </summary>
        private async Task<FileSystemOperationCollisionDecision> TryResolveFolderCollision(FileSystemOperationItem folderConflictItem)
        {
            if (_folderCollisionResolveDecision != null) return _folderCollisionResolveDecision;
            
            var result = await OperationCollisionResolver.ResolveFolder(folderConflictItem);
            if (result.RememberSelection)
            {
                _folderCollisionResolveDecision = result;
            }
            return result;
        }
        
        private async Task<FileSystemOperationCollisionDecision> TryResolveFileCollision(FileSystemOperationItem fileOperationItem)
        {
            if (_fileCollisionResolveDecision != null) return _fileCollisionResolveDecision;
            
            var result = await OperationCollisionResolver.ResolveFile(fileOperationItem);
            if (result.RememberSelection)
            {
                _fileCollisionResolveDecision = result;
            }
            return result;
        }

        /// <summary>
        /// With no resolver the folder and its gathered contents are renamed automatically and
        /// returned for requeue. Otherwise the conflict data reports the first non-folder content
        /// step's type, falling back to the folder step's own type, together with the folder's
        /// source and destination.
        /// </summary>
        private async Task<bool> ResolveFolderNameCollision(FolderConflictItem folderConflictItem)
        {
            if (OperationCollisionResolver == null)
            {
                UpdateFolderAndContentPath(folderConflictItem);
                return true;
            }

            var fileConflictData = new FileConflictData()
            {
                TotalCount  = _totalDiscoveredFiles,
                Action      = folderConflictItem.Contents.FirstOrDefault(fc => !fc.Item.IsContainer)?.Operation ?? folderConflictItem.Item.Operation,
                Location    = folderConflictItem.Item.Item.Path,
                Destination = folderConflictItem.Item.DestinationPath
            };
            
            // Manual is the only answer that escalates to the per-folder question.
            FileSystemOperationCollisionDecision result = await TryResolveOperationCollision(fileConflictData);
            if (result.Action == FileSystemOperationCollisionDecisionAction.Manual)
            {
                result = await TryResolveFolderCollision(folderConflictItem.Item);
            }

            return DoFolderDecision(folderConflictItem, result);
        }

        /// <summary>
        /// True means put the folder and its contents back on the main queue, which Skip, KeepBoth
        /// and Replace all do. None or any other action returns false, and the whole group is then
        /// dropped from processing. Cancel marks the job Cancelled and throws, which ends
        /// execution.
        /// </summary>
        private bool DoFolderDecision(FolderConflictItem folderConflictItem, FileSystemOperationCollisionDecision decision)
        {
            switch (decision.Action)
            {
                case FileSystemOperationCollisionDecisionAction.Skip:
                    SkipFolder(folderConflictItem);
                    return true;
                case FileSystemOperationCollisionDecisionAction.Cancel:
                    OperationStatus = FileSystemOperationStatus.Cancelled;
                    throw new OperationCanceledException();
                case FileSystemOperationCollisionDecisionAction.KeepBoth:
                    UpdateFolderAndContentPath(folderConflictItem);
                    return true;
                case FileSystemOperationCollisionDecisionAction.Replace:
                    // Only the folder step is marked resolved, and its contents go back unresolved
                    // and are rechecked; a file that still clashes inside the merged folder
                    // therefore lands in the file conflict queue unless another folder conflict
                    // claims it.
                    folderConflictItem.Item.Resolve();
                    return true;
                case FileSystemOperationCollisionDecisionAction.None:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Marks the folder and every gathered step; AddFolderConflictBackToQueue still requeues
        /// them all afterwards.
        /// </summary>
        private void SkipFolder(FolderConflictItem folderConflictItem)
        {
            folderConflictItem.Item.SkipItem();
            
            foreach (var fileSystemOperationItem in folderConflictItem.Contents)
            {
                fileSystemOperationItem.SkipItem();
            }
        }

        /// <summary>
        /// Renames the folder's destination, then moves each content step under the new name, so if
        /// the folder goes from D:\out\Docs to a new path N, a step for D:\out\Docs\a.txt gets
        /// N\a.txt.
        /// </summary>
        private void UpdateFolderAndContentPath(FolderConflictItem folderConflictItem)
        {
            var oldPath = folderConflictItem.Item.DestinationPath;
            folderConflictItem.Item.ResolveUniqueName();
            // Delete steps act on their source path, so their destination is left alone.
            foreach (var fileSystemOperationItem in folderConflictItem.Contents.Where(x =>
                x.Operation != FileSystemOperationType.DELETING))
            {
                // string.Replace is ordinal and replaces every occurrence of the old folder path
                // in the destination string.
                string path = fileSystemOperationItem.DestinationPath.Replace(oldPath, folderConflictItem.Item.DestinationPath);
                fileSystemOperationItem.ResolveUniqueName(path);
            }
        }
        
        /// <summary>
        /// With no resolver the file gets a unique name but is not marked resolved, so it is
        /// rechecked when it comes off the queue again.
        /// </summary>
        private async Task<bool> ResolveFileNameCollision(FileSystemOperationItem fileOperationItem)
        {
            if (OperationCollisionResolver == null)
            {
                fileOperationItem.ResolveUniqueName();
                return true;
            }

            var fileConflictData = new FileConflictData()
            {
                TotalCount = _totalDiscoveredFiles,
                Action = fileOperationItem.Operation,
                Location = fileOperationItem.Item.Path,
                Destination = fileOperationItem.DestinationPath
            };
            FileSystemOperationCollisionDecision result = await TryResolveOperationCollision(fileConflictData);
            if (result.Action == FileSystemOperationCollisionDecisionAction.Manual)
            {
                result = await TryResolveFileCollision(fileOperationItem);
            }
            
            return DoFileDecision(fileOperationItem, result);
        }

        /// <summary>
        /// KeepBoth renames and also marks resolved, so the final main pass will not flag the step
        /// again; Replace only marks it resolved and keeps the existing destination.
        /// </summary>
        private bool DoFileDecision(FileSystemOperationItem fileOperationItem, FileSystemOperationCollisionDecision decision)
        {
            switch (decision.Action)
            {
                case FileSystemOperationCollisionDecisionAction.Skip:
                    fileOperationItem.SkipItem();
                    return true;
                case FileSystemOperationCollisionDecisionAction.Cancel:
                    OperationStatus = FileSystemOperationStatus.Cancelled;
                    throw new OperationCanceledException();
                case FileSystemOperationCollisionDecisionAction.KeepBoth:
                    fileOperationItem.ResolveUniqueName();
                    fileOperationItem.Resolve();
                    return true;
                case FileSystemOperationCollisionDecisionAction.Replace:
                    fileOperationItem.Resolve();
                    return true;
                case FileSystemOperationCollisionDecisionAction.None:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reports a start event with 0 of Size transferred, and a Cancel answer returns false
        /// before the disk is touched so the step is not counted complete. The directory is made at
        /// the destination, or at the source path when no destination is set, and a finish event
        /// then reports the full size.
        /// </summary>
        private bool CreateItem(FileSystemOperationItem fileOperationItem, CopyMoveProgressRoutine callback)
        {
            if (!fileOperationItem.Item.IsContainer) throw new InvalidOperationException(Strings.InvalidOperationCannotCreateFile);
            
            if (callback.Invoke((long) fileOperationItem.Size, 0, (long) fileOperationItem.Size, 0, 0,
                CopyMoveProgressCallbackReason.StreamSwitch, CTS.Token) == CopyMoveProgressResult.Cancel) return false;
            
            SystemIO.CreateDirectory(fileOperationItem.DestinationPath ?? fileOperationItem.Item.Path);
            
            callback.Invoke((long) fileOperationItem.Size, (long) fileOperationItem.Size, (long) fileOperationItem.Size, (long) fileOperationItem.Size, 0,
                CopyMoveProgressCallbackReason.ChunkFinished, CTS.Token);
            return true;
        }
        
        /// <summary>
        /// Same progress pattern as CreateItem: directories and files are moved by their own
        /// helpers from the source path to the destination.
        /// </summary>
        private bool RenameItem(FileSystemOperationItem fileOperationItem, CopyMoveProgressRoutine callback)
        {
            if (callback.Invoke((long) fileOperationItem.Size, 0, (long) fileOperationItem.Size, 0, 0,
                CopyMoveProgressCallbackReason.StreamSwitch, CTS.Token) == CopyMoveProgressResult.Cancel) return false;
            
            if (fileOperationItem.Item.IsContainer) SystemIO.MoveDirectory(fileOperationItem.Item.Path, fileOperationItem.DestinationPath);
            else                                    SystemIO.MoveFile(fileOperationItem.Item.Path, fileOperationItem.DestinationPath);
            
            callback.Invoke((long) fileOperationItem.Size, (long) fileOperationItem.Size, (long) fileOperationItem.Size, (long) fileOperationItem.Size, 0,
                CopyMoveProgressCallbackReason.ChunkFinished, CTS.Token);
            return true;
        }
        
        /// <summary>
        /// Returns false when the start event is cancelled or when a folder is not removed; a file
        /// is always reported as deleted once DeleteFile returns.
        /// </summary>
        private bool DeleteItem(FileSystemOperationItem fileOperationItem, CopyMoveProgressRoutine callback)
        {
            bool deleted;
            
            if (callback.Invoke((long) fileOperationItem.Size, 0, (long) fileOperationItem.Size, 0, 0,
                CopyMoveProgressCallbackReason.StreamSwitch, CTS.Token) == CopyMoveProgressResult.Cancel) return false;
            
            if (fileOperationItem.Item.IsContainer) deleted = DeleteFolder(fileOperationItem);
            else
            {
                // The second argument is true only for PERMANENTDELETING steps.
                SystemIO.DeleteFile(fileOperationItem.Item.Path, fileOperationItem.Operation == FileSystemOperationType.PERMANENTDELETING);
                deleted = true;
            }
            
            callback.Invoke((long) fileOperationItem.Size, (long) fileOperationItem.Size, (long) fileOperationItem.Size, (long) fileOperationItem.Size, 0,
                CopyMoveProgressCallbackReason.StreamSwitch, CTS.Token);
            return deleted;
        }

        /// <summary>
        /// Removes a folder only when it is empty, for example a source folder left behind after
        /// all of its files were moved out.
        /// </summary>
        private bool DeleteFolder(FileSystemOperationItem fileOperationItem)
        {
            if (SystemIO.DirectoryIsEmpty(fileOperationItem.Item.Path))
            {
                SystemIO.DeleteDirectory(fileOperationItem.Item.Path, false);
                // For a MOVING job the queued folder step has type DELETING, which differs from
                // the job's type, so the emptied source folder is removed but not reported as a
                // completed item.
                if (Operation == fileOperationItem.Operation)
                {
                    // Deleted as part of the current job
                    return true;
                }
            }
            // A folder that still holds something, for instance because some of its contents were
            // skipped, stays on disk and is not counted.
            return false;
        }

        /// <summary>
        /// Runs one step on the thread pool under the job token, records it as completed where the
        /// branch allows, and always advances the processed byte base afterwards; exceptions from
        /// the helpers propagate to ExecuteOperationAsync.
        /// </summary>
        private async Task ProcessOperationItem(FileSystemOperationItem fileOperationItem, CopyMoveProgressRoutine callback)
        {
            if (CTS.Token.IsCancellationRequested) throw new OperationCanceledException();

            switch (fileOperationItem.Operation)
            {
                case FileSystemOperationType.CREATING:
                    if (!await Task.Run(() => CreateItem(fileOperationItem, callback), CTS.Token)) break;
                    AddCompletedItem(fileOperationItem);
                    break;
                case FileSystemOperationType.MOVING:
                    // MOVING goes through a copy-then-delete helper, while SERVERSIDEMOVING uses a
                    // plain move; both, like COPYING, count as completed once the helper returns.
                    await Task.Run(() => SystemIO.MoveFileAsCopyDelete(fileOperationItem.Item.Path, fileOperationItem.DestinationPath, callback, CTS.Token), CTS.Token);
                    AddCompletedItem(fileOperationItem);
                    break;
                case FileSystemOperationType.SERVERSIDEMOVING:
                    await Task.Run(() => SystemIO.MoveFile(fileOperationItem.Item.Path, fileOperationItem.DestinationPath, callback, CTS.Token), CTS.Token);
                    AddCompletedItem(fileOperationItem);
                    break;
                case FileSystemOperationType.COPYING:
                    await Task.Run(() => SystemIO.CopyFile(fileOperationItem.Item.Path, fileOperationItem.DestinationPath, callback, CTS.Token), CTS.Token);
                    AddCompletedItem(fileOperationItem);
                    break;
                case FileSystemOperationType.RENAMING:
                    if (!await Task.Run(() => RenameItem(fileOperationItem, callback), CTS.Token)) break;
                    AddCompletedItem(fileOperationItem);
                    break;
                case FileSystemOperationType.DELETING:
                case FileSystemOperationType.PERMANENTDELETING:
                    if (!await Task.Run(() => DeleteItem(fileOperationItem, callback), CTS.Token)) break;
                    AddCompletedItem(fileOperationItem);
                    break;
                // No work is done for this type, but its size is still added below.
                case FileSystemOperationType.UNFOLLOWING:
                    break;
                default:
                    throw new InvalidOperationException("Invalid file operation detected.");
            }

            // Added whatever the branch did, including steps that returned false, so after a
            // 500-byte file and one folder step the next callback reports 501 plus its own
            // transferred bytes.
            _totalProcessedSize += fileOperationItem.Size;
        }

        /// <summary>
        /// Only copy and move jobs with a destination are checked, against the file bytes found
        /// during discovery.
        /// </summary>
        private void CheckForSpace()
        {
            if (Operation != FileSystemOperationType.MOVING && Operation != FileSystemOperationType.COPYING)
                return;
            if (Destination == null)
                return;
            
            // Picks the first drive whose name prefixes Destination, so D:\Backup matches D:\;
            // when no drive matches, the value is null, the comparison below is false and nothing
            // is thrown.
            long? availableSpace = System.IO.DriveInfo.GetDrives().FirstOrDefault(x => Destination.StartsWith(x.Name))?.AvailableFreeSpace;
            if (availableSpace < (long)_totalDiscoveredSize)
                ExceptionHelper.ThrowNotEnoughSpaceException();
        }

        /// <summary>
        /// Alternates between draining the main queue and deciding folder conflicts until both are
        /// empty and discovery is done, because each folder decision can requeue steps; file
        /// conflicts are decided only after that, followed by one more main pass for the steps they
        /// requeued.
        /// </summary>
        private async Task ExecuteQueue()
        {
            while (!OperationsQueue.IsEmpty || !FolderConflictQueue.IsEmpty || !DiscoveryTask.IsCompleted)
            {
                while (!OperationsQueue.IsEmpty || !DiscoveryTask.IsCompleted)
                {
                    await ExecuteMainQueue();
                }
                
                if (!FolderConflictQueue.IsEmpty)
                {
                    await ExecuteFolderConflictQueue();
                }
            }

            await ExecuteFileConflictQueue();
            
            await ExecuteMainQueue();
        }

        /// <summary>
        /// Drains the main queue, parking clashing steps and running the rest one at a time with a
        /// progress callback.
        /// </summary>
        private async Task ExecuteMainQueue()
        {
            while (!OperationsQueue.IsEmpty || !DiscoveryTask.IsCompleted)
            {
                FileSystemOperationItem fileOperationItem;
                // Polls with a delay while the queue is momentarily empty; a cancelled token makes
                // Task.Delay throw, which ends the job as cancelled.
                while (!OperationsQueue.TryDequeue(out fileOperationItem) || fileOperationItem == null)
                {
                    await Task.Delay(Constants.OperationQueueSnoozeTime, CTS.Token);
                }
                
                // A clashing step is not run now; it waits in a conflict queue until it is decided
                // and requeued.
                if (HasConflict(fileOperationItem))
                {
                    AddToCorrespondingConflictQueue(fileOperationItem);
                    continue;
                }

                await ProcessOperationItem(fileOperationItem, (totalFileSize, totalBytesTransferred, streamSize,
                    streamBytesTransferred, streamNumber, callbackReason, token) =>
                {
                    if (OperationProgressHandler == null) return CopyMoveProgressResult.Continue;
                    
                    // Blocks the copy thread until the handler answers, reporting the processed
                    // base plus this step's bytes against the discovered total.
                    ProgressUpdateResult progressUpdateResult = Task.Run(async () => await OperationProgressHandler.OperationProgressUpdated(
                        OperationId, _totalProcessedSize + (ulong) totalBytesTransferred, _totalDiscoveredSize)).Result;
                    if (progressUpdateResult == ProgressUpdateResult.Cancel)
                    {
                        // Cancelling the shared token stops later steps, and returning Cancel
                        // stops the current transfer.
                        CTS.Cancel();
                        return CopyMoveProgressResult.Cancel;
                    }
                    return CopyMoveProgressResult.Continue;
                });
            }
        }

        /// <summary>
        /// Decides each folder conflict in turn and requeues the group when the decision says so.
        /// </summary>
        private async Task ExecuteFolderConflictQueue()
        {
            while (!FolderConflictQueue.IsEmpty)
            {
                FolderConflictItem folderConflictItem;
                while (!FolderConflictQueue.TryDequeue(out folderConflictItem) || folderConflictItem == null)
                {
                    await Task.Delay(Constants.OperationQueueSnoozeTime, CTS.Token);
                }
                
                if (await ResolveFolderNameCollision(folderConflictItem))
                {
                    AddFolderConflictBackToQueue(folderConflictItem);
                }
            }
        }

        /// <summary>
        /// The folder step goes first and its contents follow in the order they were gathered, so a
        /// folder is created before anything is written into it.
        /// </summary>
        private void AddFolderConflictBackToQueue(FolderConflictItem folderConflictItem)
        {
            OperationsQueue.Enqueue(folderConflictItem.Item);
            foreach (FileSystemOperationItem folderContent in folderConflictItem.Contents)
            {
                OperationsQueue.Enqueue(folderContent);
            }
        }
        
        /// <summary>
        /// Decides each parked file step and requeues it unless the decision was None or an unknown
        /// action.
        /// </summary>
        private async Task ExecuteFileConflictQueue()
        {
            while (!FileConflictQueue.IsEmpty)
            {
                FileSystemOperationItem operationItem;
                while (!FileConflictQueue.TryDequeue(out operationItem) || operationItem == null)
                {
                    await Task.Delay(Constants.OperationQueueSnoozeTime, CTS.Token);
                }
                
                if (await ResolveFileNameCollision(operationItem))
                {
                    OperationsQueue.Enqueue(operationItem);
                }
            }
        }

        /// <summary>
        /// Wraps ExecuteOperation and always builds a result, turning cancellation into Cancelled
        /// and any other exception into Failed with the exception attached, then notifies the
        /// handler and the hook.
        /// </summary>
        protected async Task<FileSystemOperationResult> ExecuteOperationAsync()
        {
            _logger.Info($"Executing file system operation: id `{OperationId}`, type `{Operation}`.");
            var result = new FileSystemOperationResult(OperationId);
            try
            {
                result.Success = await ExecuteOperation();
            }
            catch (Exception e) when (e is ObjectDisposedException or OperationCanceledException)
            {
                // Reached by a cancel from the progress handler, a Cancel collision decision, or
                // the token firing during a queue wait.
                _logger.Warning($"Operation `{OperationId} has been canceled.");
                OperationStatus = FileSystemOperationStatus.Cancelled;
                result.Success = false;
            }
            catch (System.IO.IOException e)
            {
                _logger.Warning($"IO error while executing file operation: {e}", e);
                OperationStatus = FileSystemOperationStatus.Failed;
                result.Exception = e;
                result.Success = false;
            }
            catch (Exception e)
            {
                _logger.Warning($"Unexpected error while executing file system operation: {e}", e);
                OperationStatus = FileSystemOperationStatus.Failed;
                result.Success = false;
                result.Exception = e;
            }

            // Copies of the lists are taken so the result does not change if the job's own lists
            // are altered later.
            result.DiscoveredItems  = new List<FileSystemOperationItem>(DiscoveredItems);
            result.DiscoveredBytes  = _totalDiscoveredSize;
            result.CompletedItems   = new List<FileSystemOperationItem>(CompletedItems);
            result.CompletedBytes   = _totalProcessedSize;
            result.Status           = OperationStatus;
            
            _logger.Info($"File system operation completed: id `{OperationId}`, type `{Operation}`, status `{OperationStatus}`, discovered `{DiscoveredItems.Count}` item(s), completed `{CompletedItems.Count}` item(s).");
            
            OperationProgressHandler?.OperationCompleted(OperationId, result);
            OnOperationCompleted(result);
            return result;
        }

        /// <summary>
        /// Only copy, move, server-side move and the two delete types map here; any other job type
        /// throws, which ExecuteOperationAsync reports as Failed.
        /// </summary>
        private ProgressOperationType GetProgressOperationType(FileSystemOperationType fileSystemOperationType)
        {
            switch (fileSystemOperationType)
            {
                case FileSystemOperationType.COPYING:
                    return ProgressOperationType.Copy;
                case FileSystemOperationType.MOVING:
                case FileSystemOperationType.SERVERSIDEMOVING:
                    return ProgressOperationType.Move;
                case FileSystemOperationType.DELETING:
                case FileSystemOperationType.PERMANENTDELETING:
                    return ProgressOperationType.Delete;
                default:
                    throw new ArgumentOutOfRangeException(nameof(fileSystemOperationType));
            }
        }
        
        /// <summary>
        /// Asks the handler to start, runs discovery to completion, checks free space, then
        /// executes the queue; the status moves from Preparing to Processing and ends at Completed
        /// only if nothing throws.
        /// </summary>
        private async Task<bool> ExecuteOperation()
        {
            ProgressOperationType operationType = GetProgressOperationType(Operation);
            ProgressStartResult started = await OperationProgressHandler.OperationStarted(OperationId, operationType);
            if (started != ProgressStartResult.Success)
            {
                // Failure maps to Failed and any other non-success answer maps to Cancelled.
                OperationStatus = started == ProgressStartResult.Failure
                    ? FileSystemOperationStatus.Failed
                    : FileSystemOperationStatus.Cancelled;
                return false;
            }
            
            OperationStatus = FileSystemOperationStatus.Preparing;
            DiscoveryTask = Task.Run(async () =>
            {
                await DiscoverItemsAsync(OperationItems, Destination);
            }, CTS.Token);
            // Discovery is awaited in full, so the execution loops see DiscoveryTask already
            // completed and stop as soon as the queues are empty.
            await DiscoveryTask;
            
            // This counts every queued step, folder create and delete steps included, and is
            // passed to the resolver as TotalCount.
            _totalDiscoveredFiles = OperationsQueue.Count;
            
            CheckForSpace();
            
            OperationStatus = FileSystemOperationStatus.Processing;
            ExecutionTask = Task.Run(async () =>
            {
                await ExecuteQueue();
            }, CTS.Token);
            await ExecutionTask;
            OperationStatus = FileSystemOperationStatus.Completed;
            return true;
        }

        /// <summary>
        /// Waiting, Preparing and Processing count as active; None, Completed, Failed and Cancelled
        /// do not.
        /// </summary>
        internal bool IsOperationActive() =>
            OperationStatus is FileSystemOperationStatus.Waiting or FileSystemOperationStatus.Preparing
                or FileSystemOperationStatus.Processing;

        /// <summary>
        /// True when ContainsIgnoringCase reports the given path inside Destination or inside any
        /// input item's path.
        /// </summary>
        internal bool IsOperationInLocker(string path)
        {
            return Destination.ContainsIgnoringCase(path) ||
                   OperationItems.Any(i => i.Path.ContainsIgnoringCase(path));
        }
        
        /// <summary>
        /// Copy-like jobs get a CREATING step for the folder at its mirrored destination; deletes
        /// and the remaining job types get nothing and return null.
        /// </summary>
        private FileSystemOperationItem PreProcessDirectory(ZetaLongPaths.ZlpDirectoryInfo dir, string destinationPath)
        {
            switch (Operation)
            {
                case FileSystemOperationType.MOVING:
                case FileSystemOperationType.COPYING:
                case FileSystemOperationType.CREATING:
                case FileSystemOperationType.SERVERSIDEMOVING:
                    {
                        var path = GetNextDestinationPath(dir, destinationPath);
                        var folder = new Folder(dir.FullName, null);
                        return AddItemToQueue(folder, path, FileSystemOperationType.CREATING);
                    }
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Jobs that take content away from the source queue a DELETING step for the folder with no
        /// destination; COPYING and CREATING leave the source folder in place.
        /// </summary>
        private void PostProcessDirectory(ZetaLongPaths.ZlpDirectoryInfo dir)
        {
            switch (Operation)
            {
                case FileSystemOperationType.MOVING:
                case FileSystemOperationType.DELETING:
                case FileSystemOperationType.PERMANENTDELETING:
                case FileSystemOperationType.SERVERSIDEMOVING:
                    AddItemToQueue(new Folder(dir.FullName, null), null, FileSystemOperationType.DELETING);
                    break;
            }
        }

        /// <summary>
        /// Passes an empty or null destination through unchanged so delete jobs keep no destination
        /// all the way down; otherwise it prefers the queued CREATING step's possibly renamed
        /// destination and falls back to joining the folder name onto the parent destination.
        /// </summary>
        private string GetNextDestinationPath(FileSystemOperationItem fileOperationItem, ZetaLongPaths.ZlpDirectoryInfo dirInfo, string destinationPath)
        {
            return string.IsNullOrEmpty(destinationPath) ? destinationPath : fileOperationItem?.DestinationPath ?? SystemIO.PathCombine(destinationPath, dirInfo.Name);
        }

        private string GetNextDestinationPath(ZetaLongPaths.ZlpDirectoryInfo dirInfo, string destinationPath)
        {
            return string.IsNullOrEmpty(destinationPath) ? destinationPath : SystemIO.PathCombine(destinationPath, dirInfo.Name);
        }
        
        private string GetNextDestinationPath(File file, string destinationPath)
        {
            return string.IsNullOrEmpty(destinationPath) ? destinationPath : SystemIO.PathCombine(destinationPath, file.Name);
        }
    }
}
