/*
 * Creates move, copy, delete and cloud-sync operations and records each one in a static registry
 * keyed by operation id until the operation raises its completion event. Because the registry is
 * static, every manager instance shares it, and the query methods read it to report whether any
 * operation is pending, whether any non-cloud operation is pending, or whether an active operation
 * touches a given locker path. A further pair of methods turns items into analytics file and
 * folder records.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using EvriLix.Core.Analytics;
using EvriLix.Core.Extensions;
using EvriLix.Data.Contracts;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;
using Path = Alphaleonis.Win32.Filesystem.Path;
using File = EvriLix.FileSystem.Shared.Structure.File;

namespace EvriLix.FileSystem.Shared
{
    [AppScope(Scope.Singleton, true, AppUsing.Both)]
    public class FileSystemManager : IFileSystemManager
    {
        /// <summary>
        /// Shared by all instances; an entry leaves only when OperationCompleted fires with that
        /// entry's OperationId.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, FileSystemOperation> Operations = new ConcurrentDictionary<Guid, FileSystemOperation>();

        private readonly IMelranexLogger _logger;

        public FileSystemManager(IMelranexLogger logger)
        {
            _logger = logger;
        }

        private static T AddOperation<T>(T op) where T : FileSystemOperation, IFileSystemOperation
        {
            // The handler is attached before registration, and TryAdd ignores a duplicate id, so a
            // second operation with an existing id is returned but never registered.
            op.OperationCompleted += OperationCompleted;
            Operations.TryAdd(op.Id, op);
            return op;
        }

        /// <summary>
        /// Static, so removal works on the shared registry no matter which manager created the
        /// operation.
        /// </summary>
        private static void OperationCompleted(object sender, FileSystemOperationResult result)
        {
            Operations.TryRemove(result.OperationId, out _);
        }

        public FileMoveOperation Move(FileStructureItem item, Folder destinationFolder, MoveOperationType moveOperationType)
        {
            var move = new FileMoveOperation(item, destinationFolder, moveOperationType, _logger);
            return AddOperation(move);
        }

        public FileMoveOperation Move(IEnumerable<FileStructureItem> items, Folder destinationFolder, MoveOperationType moveOperationType)
        {
            var move = new FileMoveOperation(items, destinationFolder, moveOperationType, _logger);
            return AddOperation(move);
        }

        public FileCopyOperation Copy(FileStructureItem item, Folder destinationFolder)
        {
            var copy = new FileCopyOperation(item, destinationFolder, _logger);
            return AddOperation(copy);
        }

        public FileCopyOperation Copy(IEnumerable<FileStructureItem> items, Folder destinationFolder)
        {
            var copy = new FileCopyOperation(items, destinationFolder, _logger);
            return AddOperation(copy);
        }

        public FileDeleteOperation Delete(FileStructureItem item, bool safeDelete)
        {
            var delete = new FileDeleteOperation(item, safeDelete, _logger);
            return AddOperation(delete);
        }

        public FileDeleteOperation Delete(IEnumerable<FileStructureItem> items, bool safeDelete)
        {
            var delete = new FileDeleteOperation(items, safeDelete, _logger);
            return AddOperation(delete);
        }

        public FileCloudOperation CloudSync(ILockerContainer lockerContainer)
        {
            var delete = new FileCloudOperation(lockerContainer, _logger);
            return AddOperation(delete);
        }

        /// <summary>
        /// Returns null for ids that were never registered or whose operation has already
        /// completed.
        /// </summary>
        public FileSystemOperation GetOperation(Guid operationGuid)
        {
            if (Operations.ContainsKey(operationGuid))
                return Operations[operationGuid];
            return null;
        }

        public bool AnyOperations()
        {
            return !Operations.IsEmpty;
        }

        public bool AnyOperationsExceptSync()
        {
            // Cloud operations are ignored here, so a registry holding only one cloud sync gives
            // false while AnyOperations gives true.
            return Operations.Values.Any(x => !(x is IFileCloudOperation));
        }

        public bool AnyOperationsOnLocker(string lockerPath)
        {
            foreach (var operation in Operations)
            {
                // Registered operations that report themselves inactive do not count.
                if (operation.Value.IsOperationActive() && operation.Value.IsOperationInLocker(lockerPath))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsDestinationInsideFolderToMove(FileStructureItem source, Folder destination)
        {
            // Appending the separator keeps siblings apart: source C:\A with destination C:\A\B
            // gives true, but destination C:\AB gives false.
            return source.Path.EqualsIgnoringCase(destination.Path) ||
                   destination.Path.Contains(source.Path + Path.DirectorySeparator);
        }

        public AnalyticsFileSystem GetFileSystemForAnalytics(IEnumerable<FileSystemOperationItem> items)
        {
            var result = new AnalyticsFileSystem();

            foreach (var item in items)
            {
                // Items that are neither File nor Folder are skipped, and sizes come from the
                // operation item rather than the disk.
                if (item.Item is File)
                {
                    result.Files.Add(new AnalyticsFile(item.Item.Path, item.Size));
                }
                else if (item.Item is Folder)
                {
                    result.Folders.Add(new AnalyticsFolder(item.Item.Path, item.Size));
                }
            }

            return result;
        }

        public AnalyticsFileStructureItem GetAnalyticsFileStructure(FileStructureItem item)
        {
            // Any non-File item becomes a folder record; a missing item reports size 0 through
            // GetItemSize.
            if (item.IsContainer)
            {
                return new AnalyticsFolder(item.Path, (ulong) item.GetItemSize());
            }

            return new AnalyticsFile(item.Path, (ulong) item.GetItemSize());
        }
    }
}
