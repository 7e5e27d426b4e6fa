/*
 * Receives one operation's lifecycle, keyed by operation id: start, discovered items, status
 * changes, progress counts, item completions and the final result. Only the start and progress
 * callbacks return results to the operation; the others are notifications that are awaited as
 * tasks.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Data.Enums;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.Data.Models;

namespace EvriLix.FileSystem.Shared.Interfaces
{
    public interface IFileSystemOperationProgressHandler
    {
        Task<ProgressStartResult> OperationStarted(Guid                operationId,
                                                   ProgressOperationType operationType);

        Task DiscoveryCompleted(Guid                     operationId,
                                FileOperationDiscoveredFile[] discoveredItems);

        Task OperationStatusChanged(Guid                   operationId,
                                    FileSystemOperationStatus oldStatus,
                                    FileSystemOperationStatus newStatus);

        /// <summary>
        /// progress and progressTotal are unsigned 64-bit counts, so totals beyond the int range
        /// still fit.
        /// </summary>
        Task<ProgressUpdateResult> OperationProgressUpdated(Guid   operationId,
                                                             ulong progress,
                                                             ulong progressTotal);

        Task ItemDiscovered(Guid                   operationId,
                            FileSystemOperationItem item);

        Task ItemCompleted(Guid                   operationId,
                           FileSystemOperationItem item);

        Task OperationCompleted(Guid                  operationId,
                                FileSystemOperationResult result);
    }
}
