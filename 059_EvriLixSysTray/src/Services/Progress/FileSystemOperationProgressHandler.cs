/*
 * Adapts file system operation progress calls to the progress reporting client, passing most of
 * them straight through. Only OperationCompleted reshapes its input: it keeps the completed items
 * whose Item is a File, maps each to its path, size and destination path, and copies the exception
 * message and success flag into a FileOperationResult.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.SystemBase.Utils;
using File = EvriLix.FileSystem.Shared.Structure.File;

namespace EvriLix.SysTray.Services.Progress
{
    [AppScope(Scope.Singleton)]
    public class FileSystemOperationProgressHandler : IFileSystemOperationProgressHandler
    {
        private readonly IProgressReportingClient _progressReportingClient;

        public FileSystemOperationProgressHandler(IProgressReportingClient progressReportingClient)
        {
            _progressReportingClient = progressReportingClient;
        }

        public Task<ProgressStartResult> OperationStarted(Guid operationId, ProgressOperationType operationType)
        {
            return _progressReportingClient.OperationStarted(operationId, operationType);
        }

        public Task DiscoveryCompleted(Guid operationId, FileOperationDiscoveredFile[] discoveredItems)
        {
            return _progressReportingClient.DiscoveryCompleted(operationId, discoveredItems);
        }

        public Task ItemDiscovered(Guid operationId, FileSystemOperationItem item)
        {
            return _progressReportingClient.ItemDiscovered(operationId, item);
        }

        public Task OperationStatusChanged(Guid operationId, FileSystemOperationStatus oldStatus, FileSystemOperationStatus newStatus)
        {
            return _progressReportingClient.OperationStatusChanged(operationId, oldStatus, newStatus);
        }

        public Task<ProgressUpdateResult> OperationProgressUpdated(Guid operationId, ulong progress, ulong progressTotal)
        {
            return _progressReportingClient.OperationProgressUpdated(operationId, progress, progressTotal);
        }

        public Task ItemCompleted(Guid operationId, FileSystemOperationItem item)
        {
            return _progressReportingClient.ItemCompleted(operationId, item);
        }

        public async Task OperationCompleted(Guid operationId, FileSystemOperationResult result)
        {
            // Folders are left out of the completed list, so two completed files plus one
            // completed folder give two entries; a null CompletedItems gives a null CompletedFiles
            // rather than an empty array.
            var completedFile = result.CompletedItems
                ?.Where(x => x.Item is File)
                .Select(x => new FileOperationCompletedFile(x.Item.Path, x.Size, x.DestinationPath))
                .ToArray();

            // ExceptionMessage is null when the result carries no exception.
            var fileOperationResult = new FileOperationResult
            {
                CompletedFiles = completedFile,
                ExceptionMessage = result.Exception?.Message,
                Success = result.Success
            };

            await _progressReportingClient.OperationCompleted(operationId, fileOperationResult);
        }
    }
}
