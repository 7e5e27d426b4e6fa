/*
 * Forwards progress events to the progress reporting gRPC service, converting
 * FileSystemOperationItem values into the file models the service takes. Discovered items become
 * path and size, completed items become path, size and destination path, and the remaining calls
 * pass their arguments through unchanged.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services.Progress
{
    [AppScope(Scope.Singleton)]
    public class ProgressReportingClient : IProgressReportingClient
    {
        private readonly IProgressReportingGrpcService _progressReportingGrpcService;

        public ProgressReportingClient(IProgressReportingGrpcService progressReportingGrpcService)
        {
            _progressReportingGrpcService = progressReportingGrpcService;
        }

        public Task<ProgressStartResult> OperationStarted(Guid operationId, ProgressOperationType operationType)
        {
            return _progressReportingGrpcService.OperationStarted(operationId, operationType);
        }

        public Task ItemDiscovered(Guid operationId, FileSystemOperationItem item)
        {
            // Only the item's path and size are sent for a discovered item; its destination is not
            // known to this model.
            var discoveredFile = new FileOperationDiscoveredFile(item.Item.Path, item.Size);
            return _progressReportingGrpcService.ItemDiscovered(operationId, discoveredFile);
        }

        public Task DiscoveryCompleted(Guid operationId, FileOperationDiscoveredFile[] discoveredItems)
        {
            return _progressReportingGrpcService.DiscoveryCompleted(operationId, discoveredItems);
        }

        public Task OperationStatusChanged(Guid operationId, FileSystemOperationStatus oldStatus, FileSystemOperationStatus newStatus)
        {
            return _progressReportingGrpcService.OperationStatusChanged(operationId, oldStatus, newStatus);
        }

        public Task<ProgressUpdateResult> OperationProgressUpdated(Guid operationId, ulong progress, ulong progressTotal)
        {
            return _progressReportingGrpcService.OperationProgressUpdated(operationId, progress, progressTotal);
        }

        public Task ItemCompleted(Guid operationId, FileSystemOperationItem item)
        {
            // The completed file keeps the destination path so the receiver can tell where the
            // item ended up.
            var file = new FileOperationCompletedFile(item.Item.Path, item.Size, item.DestinationPath);

            return _progressReportingGrpcService.ItemCompleted(operationId, file);
        }

        public Task OperationCompleted(Guid operationId, FileOperationResult result)
        {
            return _progressReportingGrpcService.OperationCompleted(operationId, result);
        }
    }
}
