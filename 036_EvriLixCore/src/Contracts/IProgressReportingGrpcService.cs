/*
 * Reports each stage of a file operation under its operation Guid: start, discovered items, status
 * changes, progress, completed items and the final result.
 */
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using System;
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    public interface IProgressReportingGrpcService
    {
        /// <summary>
        /// Start returns a ProgressStartResult and progress updates return a ProgressUpdateResult,
        /// so the receiver can answer at those two points.
        /// </summary>
        Task<ProgressStartResult> OperationStarted(Guid operationId, ProgressOperationType operationType);
        Task DiscoveryCompleted(Guid operationId, FileOperationDiscoveredFile[] discoveredItems);
        Task OperationStatusChanged(Guid operationId, FileSystemOperationStatus oldStatus, FileSystemOperationStatus newStatus);
        /// <summary>
        /// Progress and its total are ulong counts; for example, 50 of 200 is a quarter done.
        /// </summary>
        Task<ProgressUpdateResult> OperationProgressUpdated(Guid operationId, ulong progress, ulong progressTotal); 
        Task ItemDiscovered(Guid operationId, FileOperationDiscoveredFile file);
        Task ItemCompleted(Guid operationId, FileOperationCompletedFile file);
        Task OperationCompleted(Guid operationId, FileOperationResult result);
    }
}
