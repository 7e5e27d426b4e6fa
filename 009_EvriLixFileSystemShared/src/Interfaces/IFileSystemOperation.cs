/*
 * Describes one file system operation over a list of items with a destination path. Callers can
 * set a progress handler and a collision resolver before calling ExecuteAsync, whose result is
 * also exposed through Result. Events report each discovered item, the end of discovery with the
 * full list, each completed item, and the final result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Data.Enums;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.FileSystem.Shared.Structure;

namespace EvriLix.FileSystem.Shared.Interfaces
{
    public interface IFileSystemOperation
    {
        Guid Id { get; }

        FileSystemOperationType Type { get; }

        FileSystemOperationStatus Status { get; }

        IList<FileStructureItem> Items { get; }

        string DestinationPath { get; }

        IFileSystemOperationProgressHandler ProgressHandler { get; set; }

        IFileSystemOperationCollisionResolver CollisionResolver { get; set; }

        bool Finished { get; }

        FileSystemOperationResult Result { get; }

        event EventHandler<FileSystemOperationItem> ItemDiscovered;

        event EventHandler<FileSystemOperationItem> ItemCompleted;

        event EventHandler<IList<FileSystemOperationItem>> DiscoveryCompleted;

        event EventHandler<FileSystemOperationResult> OperationCompleted;

        Task<FileSystemOperationResult> ExecuteAsync();
    }
}
