/*
 * Describes one file system operation identified by a Guid, with its type, the items it acts on
 * and a destination path. A caller can set a progress handler and a collision resolver and then
 * run ExecuteAsync. Events report each discovered and completed item, the end of discovery with
 * the full item list, and the final result. Status, Finished and Result expose the current state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.FileSystem.Operations;
using EvriLix.FileSystem.Structure;

namespace EvriLix.FileSystem.Interfaces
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
