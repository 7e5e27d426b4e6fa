/*
 * Receives progress callbacks for a file operation, keyed by its Guid. The callbacks cover its
 * start, each item discovered, discovery completion, status changes, progress against a total,
 * completion of each item and final completion. Only the start callback is asynchronous, and
 * progress updates return a ProgressUpdateResult.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;

namespace EvriLix.Services.Progress;

public interface IOperationProgressService
{
  Task<ProgressStartResult> OperationStarted(Guid operationId, ProgressOperationType operationType);

  void ItemDiscovered(Guid operationId, FileOperationDiscoveredFile file);

  void DiscoveryCompleted(Guid operationId, FileOperationDiscoveredFile[] discoveredItems);

  void OperationStatusChanged(Guid operationId,
    FileSystemOperationStatus oldStatus,
    FileSystemOperationStatus newStatus
  );

  ProgressUpdateResult OperationProgressUpdated(
    Guid operationId,
    ulong progress,
    ulong progressTotal
  );

  void ItemCompleted(Guid operationId, FileOperationCompletedFile file);

  void OperationCompleted(Guid operationId, FileOperationResult result);
}
