/*
 * Receives callbacks from a running file operation: status changes, progress counts answered with
 * a ProgressUpdateResult, each discovered and completed item, and an awaitable completion, while
 * exposing a CancellationToken.
 */
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Data.Client.Contracts.Windows
{
    public interface IProgressHandlerViewModel
    {
        CancellationToken Token { get; }

        void OperationStatusChanged(FileSystemOperationStatus status);

        ProgressUpdateResult OperationProgressUpdated(ulong progress, ulong progressTotal);

        Task OperationCompleted(FileOperationResult result);

        void ItemDiscovered(FileOperationDiscoveredFile file);

        void ItemCompleted(FileOperationCompletedFile file);
    }
}
