/*
 * Starts file system operations and looks them up again. Move, copy and delete each have a
 * single-item and a batch overload, and cloud sync starts from a locker container. Each call
 * returns an operation object. GetOperation finds an operation by id, and the Any queries check
 * for operations overall, on one locker path, or other than sync. The manager also builds
 * analytics descriptions of items and checks whether a destination lies inside a source.
 */
#region usings

using System;
using System.Collections.Generic;
using EvriLix.Core.Analytics;
using EvriLix.Data.Contracts;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.FileSystem.Shared.Structure;

#endregion

namespace EvriLix.FileSystem.Shared.Interfaces
{
    public interface IFileSystemManager
    {
        /// <summary>
        /// MoveOperationType chooses between a copy followed by a safe delete and a plain move.
        /// </summary>
        FileMoveOperation Move(FileStructureItem item,
                               Folder            destinationFolder,
                               MoveOperationType moveOperationType);

        FileMoveOperation Move(IEnumerable<FileStructureItem> items,
                               Folder                         destinationFolder,
                               MoveOperationType              moveOperationType);

        FileCopyOperation Copy(FileStructureItem item, Folder destinationFolder);

        FileCopyOperation Copy(IEnumerable<FileStructureItem> items, Folder destinationFolder);

        /// <summary>
        /// safeDelete is chosen per call and applies to the whole batch.
        /// </summary>
        FileDeleteOperation Delete(IEnumerable<FileStructureItem> items, bool safeDelete);

        FileDeleteOperation Delete(FileStructureItem item, bool safeDelete);

        FileCloudOperation CloudSync(ILockerContainer lockerContainer);

        FileSystemOperation GetOperation(Guid operationGuid);

        bool AnyOperationsOnLocker(string lockerPath);

        bool AnyOperationsExceptSync();

        bool AnyOperations();

        AnalyticsFileStructureItem GetAnalyticsFileStructure(FileStructureItem item);

        AnalyticsFileSystem GetFileSystemForAnalytics(IEnumerable<FileSystemOperationItem> items);

        bool IsDestinationInsideFolderToMove(FileStructureItem source, Folder destination);
    }
}
