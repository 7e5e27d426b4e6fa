/*
 * Receives callbacks from a running operation: status changes, discovered and completed items, and
 * the final result. It also supplies the cancellation token.
 */
using System.Threading;
using Alphaleonis.Win32.Filesystem;
using EvriLix.FileSystem.Operations;

namespace EvriLix.FileSystem.Interfaces
{
    public interface IFileSystemOperationProgressHandler
    {
        CancellationToken Token { get; }

        void OperationStatusChanged(FileSystemOperationStatus status);

        /// <summary>
        /// Gets per-item and overall progress counts as unsigned totals and returns the AlphaFS
        /// progress result type used in its copy and move callbacks.
        /// </summary>
        CopyMoveProgressResult OperationProgress(FileSystemOperationStatus status, FileSystemOperationItem item, ulong itemProgress, ulong itemProgressTotal, ulong progress, ulong progressTotal);

        void ItemDiscovered(FileSystemOperationItem item);

        void ItemCompleted(FileSystemOperationItem item);

        void OperationCompleted(FileSystemOperationResult result);
    }
}
